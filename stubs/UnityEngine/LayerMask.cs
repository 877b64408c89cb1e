// Stand-in for UnityEngine.LayerMask (Unity engine): the table of the 32 layer names. It holds the
// engine's built-in names (0 Default, 1 TransparentFX, 2 Ignore Raycast, 4 Water, 5 UI); the game's own
// names live in its project settings, which are not part of the source, so the other layers are unnamed.
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] names = {
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"", "", "", "", "", "", "", "",
			"", "", "", "", "", "", "", "",
			"", "", "", "", "", "", "", ""
		};

		// The layer of that name, or -1 if no layer has it.
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) {
				return -1;
			}
			return Array.IndexOf(names, layerName);
		}

		// The name of the layer, empty if it has none.
		public static string LayerToName(int layer)
		{
			return layer >= 0 && layer < names.Length ? names[layer] : string.Empty;
		}
	}
}
