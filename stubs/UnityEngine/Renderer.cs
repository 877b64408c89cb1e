// Stand-ins for the Unity engine's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer,
// LineRenderer, SpriteRenderer). Nothing is drawn; a renderer keeps its materials, as the engine does
// (the materials getters give this renderer its own copies of the shared ones, made once), its shadow
// and probe settings and its own data (bones, line points, sprite), and gives real world bounds from
// its mesh or points and its transform.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];
		[SerializeField] ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
		[SerializeField] bool m_ReceiveShadows = true;
		[SerializeField] Transform m_ProbeAnchor;
		// The materials that this renderer made (or was given) as its own.
		HashSet<Material> instances = new HashSet<Material>();

		public bool enabled {
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public Material sharedMaterial {
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set {
				if (m_Materials.Length == 0) {
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials {
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// This renderer's own first material (null if it has none).
		public Material material {
			get {
				if (m_Materials.Length == 0) {
					return null;
				}
				return Own(0);
			}
			set {
				sharedMaterial = value;
				instances.Add(value);
			}
		}

		public Material[] materials {
			get {
				Material[] own = new Material[m_Materials.Length];
				for (int i = 0; i < own.Length; i++) {
					own[i] = Own(i);
				}
				return own;
			}
			set {
				sharedMaterials = value;
				instances.UnionWith(m_Materials);
			}
		}

		// The material in slot i, first replaced by a copy of it if this renderer does not own it yet.
		Material Own(int i)
		{
			Material m = m_Materials[i];
			if (m != null && !instances.Contains(m)) {
				Material copy = new Material(m);
				copy.name = m.name + " (Instance)";
				instances.Add(copy);
				m_Materials[i] = copy;
				m = copy;
			}
			return m;
		}

		public ShadowCastingMode shadowCastingMode {
			get { return m_CastShadows; }
			set { m_CastShadows = value; }
		}

		public bool castShadows {
			get { return m_CastShadows != ShadowCastingMode.Off; }
			set { m_CastShadows = value ? ShadowCastingMode.On : ShadowCastingMode.Off; }
		}

		public bool receiveShadows {
			get { return m_ReceiveShadows; }
			set { m_ReceiveShadows = value; }
		}

		public Transform probeAnchor {
			get { return m_ProbeAnchor; }
			set { m_ProbeAnchor = value; }
		}

		// The world-space box around what this renderer draws.
		public Bounds bounds {
			get { return WorldBounds(); }
		}

		internal virtual Bounds WorldBounds()
		{
			return new Bounds(transform.position, Vector3.zero);
		}

		// The world box around a local box carried by a matrix (its eight corners).
		internal static Bounds Transformed(Bounds local, Matrix4x4 localToWorld)
		{
			Vector3 min = local.min, max = local.max;
			Bounds b = new Bounds(localToWorld.MultiplyPoint3x4(min), Vector3.zero);
			for (int i = 1; i < 8; i++) {
				Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
				b.Encapsulate(localToWorld.MultiplyPoint3x4(corner));
			}
			return b;
		}
	}

	public class MeshRenderer : Renderer
	{
		// The mesh of this object's MeshFilter, carried by the transform.
		internal override Bounds WorldBounds()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter == null || filter.sharedMesh == null) {
				return base.WorldBounds();
			}
			return Transformed(filter.sharedMesh.bounds, transform.localToWorldMatrix);
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		[SerializeField] Mesh m_Mesh;
		[SerializeField] Transform[] m_Bones = new Transform[0];
		[SerializeField] Transform m_RootBone;
		[SerializeField] bool m_UpdateWhenOffscreen;

		public Mesh sharedMesh {
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}

		public Transform[] bones {
			get { return (Transform[])m_Bones.Clone(); }
			set { m_Bones = value == null ? new Transform[0] : (Transform[])value.Clone(); }
		}

		public Transform rootBone {
			get { return m_RootBone; }
			set { m_RootBone = value; }
		}

		public bool updateWhenOffscreen {
			get { return m_UpdateWhenOffscreen; }
			set { m_UpdateWhenOffscreen = value; }
		}

		// The mesh in its bind pose, carried by the root bone (or this transform).
		internal override Bounds WorldBounds()
		{
			if (m_Mesh == null) {
				return base.WorldBounds();
			}
			Transform t = m_RootBone != null ? m_RootBone : transform;
			return Transformed(m_Mesh.bounds, t.localToWorldMatrix);
		}
	}

	public class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] m_Positions = { Vector3.zero, Vector3.forward };
		[SerializeField] bool m_UseWorldSpace = true;
		[SerializeField] float m_StartWidth = 1f;
		[SerializeField] float m_EndWidth = 1f;

		public bool useWorldSpace {
			get { return m_UseWorldSpace; }
			set { m_UseWorldSpace = value; }
		}

		// The number of points; new ones start at the origin.
		public void SetVertexCount(int count)
		{
			Vector3[] resized = new Vector3[System.Math.Max(0, count)];
			System.Array.Copy(m_Positions, resized, System.Math.Min(m_Positions.Length, resized.Length));
			m_Positions = resized;
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length) {
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			m_Positions[index] = position;
		}

		public void SetWidth(float start, float end)
		{
			m_StartWidth = start;
			m_EndWidth = end;
		}

		// Colours only matter to drawing: nothing to keep.
		public void SetColors(Color start, Color end)
		{
		}

		// The box around the points, widened by half the line's width.
		internal override Bounds WorldBounds()
		{
			if (m_Positions.Length == 0) {
				return base.WorldBounds();
			}
			Bounds b = new Bounds(Point(0), Vector3.zero);
			for (int i = 1; i < m_Positions.Length; i++) {
				b.Encapsulate(Point(i));
			}
			float half = System.Math.Max(m_StartWidth, m_EndWidth) * 0.5f;
			b.extents += new Vector3(half, half, half);
			return b;
		}

		Vector3 Point(int i)
		{
			return m_UseWorldSpace ? m_Positions[i] : transform.TransformPoint(m_Positions[i]);
		}
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;

		public Sprite sprite {
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public Color color {
			get { return m_Color; }
			set { m_Color = value; }
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off,
		On
	}
}
