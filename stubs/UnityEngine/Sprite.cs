// Stand-in for UnityEngine.Sprite (Unity engine): a sprite asset, a blank placeholder here.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
	}
}
