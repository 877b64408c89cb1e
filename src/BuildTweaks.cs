using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-build switches read from the "BuildTweaks" text resource, one "key=value" a line.
/// </summary>
public static class BuildTweaks
{
	private static Dictionary<string, string> values;

	/// <summary>
	/// The value set for key in this build, or null.
	/// </summary>
	public static string GetValue(string key)
	{
		if (values == null)
		{
			values = new Dictionary<string, string>();
			TextAsset asset = Resources.Load<TextAsset>("BuildTweaks");
			string text = asset != null ? asset.text : null;
			if (!string.IsNullOrEmpty(text))
			{
				foreach (string line in text.Split('\n'))
				{
					int eq = line.IndexOf('=');
					if (eq > 0)
					{
						values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
					}
				}
			}
		}
		string value;
		return values.TryGetValue(key, out value) ? value : null;
	}
}
