// Stand-in for UnityEngine.Mesh (Unity engine): holds vertices, sub-mesh indices, uvs, colours, normals and
// skinning data, and computes its bounds and normals; it is not drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        // Arrays are copied in and out and replaced, never changed in place, so a copy made by Instantiate stays apart.
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Vector2[] m_Uv = new Vector2[0];
        private Vector2[] m_Uv2 = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        private BoneWeight[] m_BoneWeights = new BoneWeight[0];
        private int[][] m_Indices = { new int[0] };
        private MeshTopology[] m_Topologies = { MeshTopology.Triangles };
        private Bounds m_Bounds;

        private static T[] Copy<T>(T[] pArray)
        {
            return pArray == null ? new T[0] : (T[])pArray.Clone();
        }

        // Setting the vertices recomputes the bounds, as in Unity.
        public Vector3[] vertices
        {
            get { return Copy(m_Vertices); }
            set
            {
                m_Vertices = Copy(value);
                RecalculateBounds();
            }
        }

        public int vertexCount
        {
            get { return m_Vertices.Length; }
        }

        public Vector3[] normals
        {
            get { return Copy(m_Normals); }
            // Arrays of any length are taken, unlike Unity, which rejects normals, tangents, uvs
            // or colours whose length differs from the vertex count.
            set { m_Normals = Copy(value); }
        }

        public Vector4[] tangents
        {
            get { return Copy(m_Tangents); }
            set { m_Tangents = Copy(value); }
        }

        public Vector2[] uv
        {
            get { return Copy(m_Uv); }
            set { m_Uv = Copy(value); }
        }

        public Vector2[] uv2
        {
            get { return Copy(m_Uv2); }
            set { m_Uv2 = Copy(value); }
        }

        // colors and colors32 are one channel, as in Unity.
        public Color[] colors
        {
            get { return Copy(m_Colors); }
            set { m_Colors = Copy(value); }
        }

        public Color32[] colors32
        {
            get { return Array.ConvertAll(m_Colors, lColor => (Color32)lColor); }
            set { m_Colors = value == null ? new Color[0] : Array.ConvertAll(value, lColor => (Color)lColor); }
        }

        public Matrix4x4[] bindposes
        {
            get { return Copy(m_Bindposes); }
            set { m_Bindposes = Copy(value); }
        }

        public BoneWeight[] boneWeights
        {
            get { return Copy(m_BoneWeights); }
            set { m_BoneWeights = Copy(value); }
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public int subMeshCount
        {
            get { return m_Indices.Length; }
            set
            {
                int lOld = m_Indices.Length;
                Array.Resize(ref m_Indices, value);
                Array.Resize(ref m_Topologies, value);
                for (int i = lOld; i < value; i++)
                {
                    m_Indices[i] = new int[0];
                }
            }
        }

        // All triangle sub-meshes, one after the other; setting makes one sub-mesh.
        public int[] triangles
        {
            get
            {
                List<int> lAll = new List<int>();
                for (int i = 0; i < m_Indices.Length; i++)
                {
                    lAll.AddRange(GetTriangles(i));
                }
                return lAll.ToArray();
            }
            set
            {
                // Indices are not checked, unlike Unity, which rejects triangles that point past
                // the vertex array or whose count is not a multiple of three.
                m_Indices = new int[][] { Copy(value) };
                m_Topologies = new MeshTopology[] { MeshTopology.Triangles };
            }
        }

        public int[] GetTriangles(int submesh)
        {
            return m_Topologies[submesh] == MeshTopology.Triangles ? Copy(m_Indices[submesh]) : new int[0];
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            SetIndices(triangles, MeshTopology.Triangles, submesh);
        }

        public int[] GetIndices(int submesh)
        {
            return Copy(m_Indices[submesh]);
        }

        public MeshTopology GetTopology(int submesh)
        {
            return m_Topologies[submesh];
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            int[][] lIndices = (int[][])m_Indices.Clone();
            MeshTopology[] lTopologies = (MeshTopology[])m_Topologies.Clone();
            // A sub-mesh past the end grows the lists, with empty ones in between, unlike Unity,
            // which reports an out-of-bounds sub-mesh until subMeshCount is raised.
            if (submesh >= lIndices.Length)
            {
                Array.Resize(ref lIndices, submesh + 1);
                Array.Resize(ref lTopologies, submesh + 1);
                for (int i = m_Indices.Length; i < submesh; i++)
                {
                    lIndices[i] = new int[0];
                }
            }
            lIndices[submesh] = Copy(indices);
            lTopologies[submesh] = topology;
            m_Indices = lIndices;
            m_Topologies = lTopologies;
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Uv = new Vector2[0];
            m_Uv2 = new Vector2[0];
            m_Colors = new Color[0];
            m_Bindposes = new Matrix4x4[0];
            m_BoneWeights = new BoneWeight[0];
            m_Indices = new int[][] { new int[0] };
            m_Topologies = new MeshTopology[] { MeshTopology.Triangles };
            m_Bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Bounds lBounds = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 lVertex in m_Vertices)
            {
                lBounds.Encapsulate(lVertex);
            }
            m_Bounds = lBounds;
        }

        // Each vertex's normal is the sum of its triangles' face normals (weighted by area), normalised.
        public void RecalculateNormals()
        {
            Vector3[] lNormals = new Vector3[m_Vertices.Length];
            for (int lSub = 0; lSub < m_Indices.Length; lSub++)
            {
                int[] lTriangles = GetTriangles(lSub);
                for (int i = 0; i + 2 < lTriangles.Length; i += 3)
                {
                    int lA = lTriangles[i], lB = lTriangles[i + 1], lC = lTriangles[i + 2];
                    Vector3 lFace = Vector3.Cross(m_Vertices[lB] - m_Vertices[lA], m_Vertices[lC] - m_Vertices[lA]);
                    lNormals[lA] += lFace;
                    lNormals[lB] += lFace;
                    lNormals[lC] += lFace;
                }
            }
            for (int i = 0; i < lNormals.Length; i++)
            {
                lNormals[i].Normalize();
            }
            m_Normals = lNormals;
        }

        // Nothing is drawn, so there is no vertex order to improve.
        public void Optimize()
        {
        }

        internal void CopyFrom(Mesh pSource)
        {
            m_Vertices = pSource.m_Vertices;
            m_Normals = pSource.m_Normals;
            m_Tangents = pSource.m_Tangents;
            m_Uv = pSource.m_Uv;
            m_Uv2 = pSource.m_Uv2;
            m_Colors = pSource.m_Colors;
            m_Bindposes = pSource.m_Bindposes;
            m_BoneWeights = pSource.m_BoneWeights;
            m_Indices = pSource.m_Indices;
            m_Topologies = pSource.m_Topologies;
            m_Bounds = pSource.m_Bounds;
        }
    }
}
