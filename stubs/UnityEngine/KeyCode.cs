// Stand-in for UnityEngine.KeyCode (Unity engine): the keys that the scripts ask about (Escape is Android's back button).
namespace UnityEngine
{
    public enum KeyCode
    {
        /// <summary>
        /// Escape is 0 here but 27 in Unity, so int casts differ.
        /// </summary>
        Escape
    }
}
