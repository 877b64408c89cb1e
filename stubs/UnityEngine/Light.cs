// Stand-in for UnityEngine.Light (Unity engine): nothing is lit here; a light keeps the settings the
// game sets and reads back.
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] float m_Intensity = 1f;
		[SerializeField] float m_Range = 10f;
		[SerializeField] LightShadows m_Shadows = LightShadows.None;
		[SerializeField] int m_CullingMask = -1;

		public Color color {
			get { return m_Color; }
			set { m_Color = value; }
		}

		public float intensity {
			get { return m_Intensity; }
			set { m_Intensity = value; }
		}

		public float range {
			get { return m_Range; }
			set { m_Range = value; }
		}

		public LightShadows shadows {
			get { return m_Shadows; }
			set { m_Shadows = value; }
		}

		// The layers lit (bit n for layer n; -1 all).
		public int cullingMask {
			get { return m_CullingMask; }
			set { m_CullingMask = value; }
		}
	}

	public enum LightShadows
	{
		None,
		Hard
	}
}
