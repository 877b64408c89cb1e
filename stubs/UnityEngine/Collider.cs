// Stand-ins for the Unity engine's colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider,
// MeshCollider, CharacterController) and Collision. There is no physics world here, so nothing ever
// collides; a collider keeps its shape and settings and gives real world bounds of its shape.
namespace UnityEngine
{
	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] bool m_IsTrigger;

		public bool enabled {
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool isTrigger {
			get { return m_IsTrigger; }
			set { m_IsTrigger = value; }
		}

		// The world-space box around the collider's shape.
		public Bounds bounds {
			get { return WorldBounds(); }
		}

		internal virtual Bounds WorldBounds()
		{
			return new Bounds(transform.position, Vector3.zero);
		}

		// The point of the bounds nearest to the position (the position itself if inside).
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			Vector3 min = b.min, max = b.max;
			return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
		}
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Size = Vector3.one;

		public Vector3 center {
			get { return m_Center; }
			set { m_Center = value; }
		}

		public Vector3 size {
			get { return m_Size; }
			set { m_Size = value; }
		}

		internal override Bounds WorldBounds()
		{
			return Renderer.Transformed(new Bounds(m_Center, m_Size), transform.localToWorldMatrix);
		}
	}

	public class SphereCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] float m_Radius = 0.5f;

		public Vector3 center {
			get { return m_Center; }
			set { m_Center = value; }
		}

		public float radius {
			get { return m_Radius; }
			set { m_Radius = value; }
		}

		// The sphere stays round: its radius grows with the largest scale of its axes.
		internal override Bounds WorldBounds()
		{
			Vector3 s = transform.lossyScale;
			float r = m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			return new Bounds(transform.TransformPoint(m_Center), new Vector3(r, r, r) * 2f);
		}
	}

	public class CapsuleCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] float m_Radius = 0.5f;
		[SerializeField] float m_Height = 2f;
		[SerializeField] int m_Direction = 1;

		public Vector3 center {
			get { return m_Center; }
			set { m_Center = value; }
		}

		public float radius {
			get { return m_Radius; }
			set { m_Radius = value; }
		}

		public float height {
			get { return m_Height; }
			set { m_Height = value; }
		}

		// The axis the capsule lies along: 0 X, 1 Y, 2 Z.
		public int direction {
			get { return m_Direction; }
			set { m_Direction = value; }
		}

		internal override Bounds WorldBounds()
		{
			Vector3 size = new Vector3(m_Radius, m_Radius, m_Radius) * 2f;
			size[Mathf.Clamp(m_Direction, 0, 2)] = Mathf.Max(m_Height, m_Radius * 2f);
			return Renderer.Transformed(new Bounds(m_Center, size), transform.localToWorldMatrix);
		}
	}

	public class MeshCollider : Collider
	{
		[SerializeField] Mesh m_Mesh;

		public Mesh sharedMesh {
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}

		internal override Bounds WorldBounds()
		{
			if (m_Mesh == null) {
				return base.WorldBounds();
			}
			return Renderer.Transformed(m_Mesh.bounds, transform.localToWorldMatrix);
		}
	}

	// A capsule moved by the game's own code rather than by forces: a collider with no more here.
	public class CharacterController : Collider
	{
	}

	/// <summary>
	/// A contact reported to OnCollision* messages: never made here, as nothing collides.
	/// </summary>
	public class Collision
	{
		public Collider collider { get; internal set; }

		public GameObject gameObject {
			get { return collider != null ? collider.gameObject : null; }
		}
	}
}
