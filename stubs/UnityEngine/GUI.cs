// Stand-ins for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUILayoutOption, GUIStyle,
// GUISkin, GUIText). Nothing is drawn and no control is ever pressed or dragged here: a button gives
// false, a slider or scroll view gives back the value it was handed. The GUI state (colour, depth,
// matrix) and a GUIText's text and material are kept.
namespace UnityEngine
{
	public class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static int depth { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void Label(Rect position, string text)
		{
		}

		public static bool Button(Rect position, string text)
		{
			return false;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			return value;
		}
	}

	public class GUILayout
	{
		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption();
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption();
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return false;
		}

		public static void BeginArea(Rect screenRect)
		{
		}

		public static void EndArea()
		{
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}
	}

	// A size or stretch option of a layout control.
	public sealed class GUILayoutOption
	{
		internal GUILayoutOption()
		{
		}
	}

	// The look of a GUI control: kept as a plain object here.
	public sealed class GUIStyle
	{
	}

	// A set of GUI styles: a blank placeholder asset here.
	public sealed class GUISkin : Object
	{
	}

	// A text label on the screen (the legacy GUI element): its text and material are kept; with none
	// set, the material is a blank one of the engine's text shader, as a font's would be.
	public sealed class GUIText : Behaviour
	{
		[SerializeField] string m_Text = string.Empty;
		[SerializeField] Material m_Material;

		public string text {
			get { return m_Text; }
			set { m_Text = value; }
		}

		public Material material {
			get {
				if (m_Material == null) {
					m_Material = new Material(Shader.Find("GUI/Text Shader"));
				}
				return m_Material;
			}
			set { m_Material = value; }
		}
	}
}
