// Stand-in for UnityEngine.SystemLanguage (Unity engine): the device's languages that the scripts tell apart.
namespace UnityEngine
{
    public enum SystemLanguage
    {
        Czech,
        Danish,
        Dutch,
        English,
        Finnish,
        French,
        German,
        Italian,
        Japanese,
        Korean,
        Norwegian,
        Portuguese,
        Russian,
        Spanish,
        Swedish,
        Thai,
        Turkish
    }
}
