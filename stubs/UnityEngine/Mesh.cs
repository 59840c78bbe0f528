// Stand-in for the Unity engine's Mesh and MeshFilter. The mesh is real data (vertices, triangles
// per sub-mesh, uv, bounds) and RecalculateBounds computes for real; nothing is drawn. As in Unity,
// the arrays read from a mesh are copies, assigning triangles recalculates the bounds, and
// MeshFilter.mesh gives the filter its own copy of a shared mesh it did not create or receive
// through .mesh.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;
        internal MeshFilter m_InstanceOwner;

        public Mesh() { }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
            }
        }

        // All sub-meshes' triangles in order; setting makes one sub-mesh of them.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] t in m_SubMeshes) all.AddRange(t);
                return all.ToArray();
            }
            set
            {
                int[] tris = value != null ? (int[])value.Clone() : new int[0];
                CheckIndices(tris);
                m_SubMeshes = new List<int[]> { tris };
                RecalculateBounds();
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
                throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
            int[] tris = (int[])triangles.Clone();
            CheckIndices(tris);
            m_SubMeshes[submesh] = tris;
            RecalculateBounds();
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
                throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
            return (int[])m_SubMeshes[submesh].Clone();
        }

        void CheckIndices(int[] tris)
        {
            if (tris.Length % 3 != 0)
                throw new ArgumentException("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
            foreach (int i in tris)
                if (i < 0 || i >= m_Vertices.Length)
                    throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices.");
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
        }

        // The box round every vertex (an empty mesh has an empty box at the origin).
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                    m_Mesh.m_InstanceOwner = this;
                }
                else if (!ReferenceEquals(m_Mesh.m_InstanceOwner, this))
                {
                    Mesh copy = Instantiate(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    copy.m_InstanceOwner = this;
                    m_Mesh = copy;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                if (value != null) value.m_InstanceOwner = this;
            }
        }
    }
}
