// Stand-ins for UnityEngine.RenderSettings and UnityEngine.QualitySettings (Unity engine): the scene's
// fog and ambient light and the quality level's shadow distance, kept for the game to read back, with
// the engine's defaults for a new scene. Nothing is drawn with them.
namespace UnityEngine
{
	public sealed class RenderSettings : Object
	{
		public static bool fog { get; set; }
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity { get; set; } = 0.01f;
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public enum FogMode
	{
		ExponentialSquared = 3
	}

	public sealed class QualitySettings : Object
	{
		public static float shadowDistance { get; set; } = 150f;
	}
}
