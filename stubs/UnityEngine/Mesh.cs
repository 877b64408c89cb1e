// Stand-ins for UnityEngine.Mesh and UnityEngine.MeshFilter (Unity engine). A mesh keeps real arrays
// (vertices, triangles by sub-mesh, uv, uv2, colours) and real bounds, which setting the vertices
// recomputes, as in the engine; arrays go in and out as copies. Nothing is uploaded or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector2[] m_UV = new Vector2[0];
		Vector2[] m_UV2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };
		Bounds m_Bounds;

		public Mesh()
		{
		}

		// Instantiate: the arrays are never changed in place, so only the sub-mesh list is copied.
		internal override Object CloneObject()
		{
			Mesh copy = (Mesh)base.CloneObject();
			copy.subMeshes = new List<int[]>(subMeshes);
			return copy;
		}

		public Vector3[] vertices {
			get { return (Vector3[])m_Vertices.Clone(); }
			set {
				m_Vertices = Copy(value);
				RecalculateBounds();
			}
		}

		public Vector2[] uv {
			get { return (Vector2[])m_UV.Clone(); }
			set { m_UV = Copy(value); }
		}

		public Vector2[] uv2 {
			get { return (Vector2[])m_UV2.Clone(); }
			set { m_UV2 = Copy(value); }
		}

		public Color[] colors {
			get { return (Color[])m_Colors.Clone(); }
			set { m_Colors = Copy(value); }
		}

		// Every sub-mesh's triangles, one after another; setting them makes a single sub-mesh.
		public int[] triangles {
			get {
				List<int> all = new List<int>();
				foreach (int[] tris in subMeshes) {
					all.AddRange(tris);
				}
				return all.ToArray();
			}
			set {
				subMeshes.Clear();
				subMeshes.Add(Copy(value));
			}
		}

		public int subMeshCount {
			get { return subMeshes.Count; }
			set {
				while (subMeshes.Count > value) {
					subMeshes.RemoveAt(subMeshes.Count - 1);
				}
				while (subMeshes.Count < value) {
					subMeshes.Add(new int[0]);
				}
			}
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh < 0 || submesh >= subMeshes.Count) {
				Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
				return;
			}
			subMeshes[submesh] = Copy(triangles);
		}

		public Bounds bounds {
			get { return m_Bounds; }
			set { m_Bounds = value; }
		}

		// The smallest box around the vertices.
		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) {
				m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices) {
				b.Encapsulate(v);
			}
			m_Bounds = b;
		}

		// Empties the mesh of its vertex data and triangles.
		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_UV = new Vector2[0];
			m_UV2 = new Vector2[0];
			m_Colors = new Color[0];
			for (int i = 0; i < subMeshes.Count; i++) {
				subMeshes[i] = new int[0];
			}
			m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		// Hints for the device's buffers: nothing to do here.
		public void MarkDynamic()
		{
		}

		public void Optimize()
		{
		}

		static T[] Copy<T>(T[] values)
		{
			return values == null ? new T[0] : (T[])values.Clone();
		}
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;
		// The copy of the shared mesh that this filter made for its own use (see mesh).
		Mesh instance;

		public Mesh sharedMesh {
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}

		// This filter's own mesh: a copy of the shared mesh the first time it is asked for (a new
		// empty mesh if there is none), as the engine does, so changes to it touch no other object.
		public Mesh mesh {
			get {
				if (m_Mesh == null) {
					m_Mesh = new Mesh();
					instance = m_Mesh;
				} else if (m_Mesh != instance) {
					Mesh copy = Instantiate(m_Mesh);
					copy.name = m_Mesh.name + " Instance";
					m_Mesh = copy;
					instance = copy;
				}
				return m_Mesh;
			}
			set {
				m_Mesh = value;
				instance = value;
			}
		}
	}
}
