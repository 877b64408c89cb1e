// Stand-in for UnityEngine.HideFlags (Unity engine): editor visibility flags of an object; kept, not used.
using System;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		DontSave = 52,
		HideAndDontSave = 61
	}
}
