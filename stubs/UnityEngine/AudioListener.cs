// Stand-in for UnityEngine.AudioListener (Unity engine): the ears of the scene. No sound is played
// here; the component only marks where a listener would be.
namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
	}
}
