// Stand-in for UnityEngine.Camera (Unity engine). Nothing is drawn (Render does nothing), but the
// camera's maths are real: its view matrix from its transform (looking down its forward axis), its
// perspective or orthographic projection, and the conversions between world, viewport and screen
// points, on its rect of the screen (Screen.width x Screen.height) or of its target texture.
// Camera.main is the first enabled camera on an active object tagged "MainCamera".
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		[SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
		[SerializeField] int m_CullingMask = -1;
		[SerializeField] float m_Depth;
		[SerializeField] float m_FieldOfView = 60f;
		[SerializeField] float m_NearClipPlane = 0.3f;
		[SerializeField] float m_FarClipPlane = 1000f;
		[SerializeField] bool m_Orthographic;
		[SerializeField] float m_OrthographicSize = 5f;
		[SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		[SerializeField] RenderTexture m_TargetTexture;
		[SerializeField] TransparencySortMode m_TransparencySortMode = TransparencySortMode.Default;
		// An aspect the game set; otherwise the aspect of the pixel rect.
		float? aspectOverride;

		public static Camera main {
			get {
				foreach (Camera c in FindObjectsOfType<Camera>()) {
					if (c.tag == "MainCamera") {
						return c;
					}
				}
				return null;
			}
		}

		public CameraClearFlags clearFlags {
			get { return m_ClearFlags; }
			set { m_ClearFlags = value; }
		}

		// The layers drawn (bit n for layer n; -1 all).
		public int cullingMask {
			get { return m_CullingMask; }
			set { m_CullingMask = value; }
		}

		public float depth {
			get { return m_Depth; }
			set { m_Depth = value; }
		}

		// The vertical field of view in degrees.
		public float fieldOfView {
			get { return m_FieldOfView; }
			set { m_FieldOfView = value; }
		}

		public float nearClipPlane {
			get { return m_NearClipPlane; }
			set { m_NearClipPlane = value; }
		}

		public bool orthographic {
			get { return m_Orthographic; }
			set { m_Orthographic = value; }
		}

		// Half the height of the orthographic view, in world units.
		public float orthographicSize {
			get { return m_OrthographicSize; }
			set { m_OrthographicSize = value; }
		}

		// The part of the screen (or target texture) drawn on, in 0..1 of its width and height.
		public Rect rect {
			get { return m_Rect; }
			set { m_Rect = value; }
		}

		public RenderTexture targetTexture {
			get { return m_TargetTexture; }
			set { m_TargetTexture = value; }
		}

		public TransparencySortMode transparencySortMode {
			get { return m_TransparencySortMode; }
			set { m_TransparencySortMode = value; }
		}

		// The rect in pixels: rect (with its corners put in order and kept within 0..1) on the target.
		internal Rect pixelRect {
			get {
				float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
				float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
				float x0 = Mathf.Clamp01(Mathf.Min(m_Rect.xMin, m_Rect.xMax)), x1 = Mathf.Clamp01(Mathf.Max(m_Rect.xMin, m_Rect.xMax));
				float y0 = Mathf.Clamp01(Mathf.Min(m_Rect.yMin, m_Rect.yMax)), y1 = Mathf.Clamp01(Mathf.Max(m_Rect.yMin, m_Rect.yMax));
				return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
			}
		}

		// Width over height: as set, else that of the pixel rect.
		public float aspect {
			get {
				if (aspectOverride.HasValue) {
					return aspectOverride.Value;
				}
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { aspectOverride = value; }
		}

		// World to camera space: the camera at the origin looking down -Z, as the engine's convention.
		public Matrix4x4 worldToCameraMatrix {
			get { return Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1f, 1f, -1f)).inverse; }
		}

		// Camera space to clip space.
		public Matrix4x4 projectionMatrix {
			get {
				if (!m_Orthographic) {
					return Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane);
				}
				float top = m_OrthographicSize, right = m_OrthographicSize * aspect;
				Matrix4x4 m = Matrix4x4.identity;
				m.m00 = 1f / right;
				m.m11 = 1f / top;
				m.m22 = -2f / (m_FarClipPlane - m_NearClipPlane);
				m.m23 = -(m_FarClipPlane + m_NearClipPlane) / (m_FarClipPlane - m_NearClipPlane);
				return m;
			}
		}

		// The point in viewport space: x and y in 0..1 across the camera's rect, z the distance in
		// front of the camera in world units.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
			return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -view.z);
		}

		// The point in screen pixels (origin bottom left), z the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		// The ray from the near plane through a screen point (its z is not used).
		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect r = pixelRect;
			float x = r.width > 0f ? (position.x - r.x) / r.width * 2f - 1f : 0f;
			float y = r.height > 0f ? (position.y - r.y) / r.height * 2f - 1f : 0f;
			Matrix4x4 clipToWorld = (projectionMatrix * worldToCameraMatrix).inverse;
			Vector3 near = Unproject(clipToWorld, x, y, -1f);
			Vector3 far = Unproject(clipToWorld, x, y, 1f);
			return new Ray(near, far - near);
		}

		static Vector3 Unproject(Matrix4x4 clipToWorld, float x, float y, float z)
		{
			Vector4 p = clipToWorld * new Vector4(x, y, z, 1f);
			return new Vector3(p.x / p.w, p.y / p.w, p.z / p.w);
		}

		// Draws the camera's view: nothing is drawn here.
		public void Render()
		{
		}
	}

	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public enum TransparencySortMode
	{
		Default
	}
}
