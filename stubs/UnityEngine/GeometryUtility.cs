// Stand-in for UnityEngine.GeometryUtility (Unity engine): real frustum maths. The six planes of a
// view-projection matrix (left, right, bottom, top, near, far, their normals pointing inwards) and
// the test of a box against them.
namespace UnityEngine
{
	public sealed class GeometryUtility
	{
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
		}

		// From the rows of the matrix: a point p is inside when -w <= x, y, z <= w for (x, y, z, w) = M p.
		public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
		{
			Matrix4x4 m = worldToProjectionMatrix;
			Plane[] planes = new Plane[6];
			for (int i = 0; i < 6; i++) {
				int row = i / 2;
				float sign = i % 2 == 0 ? 1f : -1f;
				Vector3 n = new Vector3(m[3, 0] + sign * m[row, 0], m[3, 1] + sign * m[row, 1], m[3, 2] + sign * m[row, 2]);
				float d = m[3, 3] + sign * m[row, 3];
				float length = n.magnitude;
				planes[i] = new Plane(n, d / length);
			}
			return planes;
		}

		// True unless the box lies wholly behind one of the planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center, e = bounds.extents;
			foreach (Plane p in planes) {
				Vector3 n = p.normal;
				float reach = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
				if (p.GetDistanceToPoint(c) < -reach) {
					return false;
				}
			}
			return true;
		}
	}
}
