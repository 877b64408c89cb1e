// Stand-in for UnityEngine.AudioListener (Unity engine): the ears of the scene. No sound is played
// here; the component only marks where a listener would be, and the master volume is kept to be read
// back.
namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}
}
