// Stand-in for UnityEngine.Shader and UnityEngine.ShaderVariantCollection (Unity engine). No shader
// source exists here: Shader.Find gives a blank shader of the asked name (the same object for the same
// name); property names get stable ids; the LOD limit is kept; global properties (never read back)
// and warm-up are inert.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static Dictionary<string, int> propertyIDs = new Dictionary<string, int>();

		Shader()
		{
		}

		public static Shader Find(string name)
		{
			Shader shader;
			if (!shaders.TryGetValue(name, out shader) || !shader) {
				shader = new Shader();
				shader.name = name;
				shaders[name] = shader;
			}
			return shader;
		}

		// Ids count up from 1 in the order names are first seen.
		public static int PropertyToID(string name)
		{
			int id;
			if (!propertyIDs.TryGetValue(name, out id)) {
				id = propertyIDs.Count + 1;
				propertyIDs[name] = id;
			}
			return id;
		}

		public static int globalMaximumLOD { get; set; } = int.MaxValue;

		public static void SetGlobalColor(string propertyName, Color color)
		{
		}

		public static void SetGlobalVector(string propertyName, Vector4 vec)
		{
		}
	}

	// A set of shader variants to compile ahead of use: nothing to compile here.
	public sealed class ShaderVariantCollection : Object
	{
		public void WarmUp()
		{
		}
	}
}
