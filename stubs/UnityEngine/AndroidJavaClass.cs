// Stand-in for UnityEngine.AndroidJavaClass (Unity engine): a Java class of the Android player; see AndroidJavaObject.
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }
}
