// Stand-in for UnityEngine.BoneWeight (Unity engine): holds the bone and weight of a vertex.
namespace UnityEngine
{
    public struct BoneWeight
    {
        /// <summary>
        /// This stub has only the first of Unity's four bone and weight pairs.
        /// </summary>
        public int boneIndex0;
        public float weight0;
    }
}
