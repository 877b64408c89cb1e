// Stand-ins for UnityEngine.Physics and UnityEngine.RaycastHit (Unity engine). There is no physics
// world here: a raycast hits nothing (false, an empty hit), RaycastAll finds no hit; gravity is kept.
namespace UnityEngine
{
	public sealed class Physics
	{
		// Every layer but "Ignore Raycast".
		const int DefaultRaycastLayers = ~(1 << 2);

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			return new RaycastHit[0];
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			return RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
		}
	}

	/// <summary>
	/// What a raycast hit: the collider, the point and the distance along the ray.
	/// </summary>
	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; set; }
		public float distance { get; set; }

		public Transform transform {
			get { return collider != null ? collider.transform : null; }
		}
	}
}
