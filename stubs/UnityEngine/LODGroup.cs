// Stand-ins for UnityEngine.LOD and UnityEngine.LODGroup (Unity engine): a group's levels of detail,
// each with its renderers, kept as set up. Nothing switches levels here: nothing is drawn.
namespace UnityEngine
{
	public struct LOD
	{
		public Renderer[] renderers;
	}

	public class LODGroup : Component
	{
		[SerializeField] LOD[] m_LODs = new LOD[0];

		public LOD[] GetLODs()
		{
			return (LOD[])m_LODs.Clone();
		}
	}
}
