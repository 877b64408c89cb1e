// Stand-in for UnityEngine.TextAsset (Unity engine): a text file of the game's assets. The files are
// not here, so a loaded one is blank.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data = new byte[0];

		public string text {
			get { return Encoding.UTF8.GetString(data); }
		}
	}
}
