// Stand-in for UnityEngine.ScriptableObject (Unity engine): a data object that lives outside the
// scene.
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
