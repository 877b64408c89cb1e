// Stand-in for the Display helpers and Options of the ColliderView collider visualiser (an outside
// debug-drawing plug-in, of which src/ColliderView holds two files): they set the drawing colour and
// emit a mesh's triangles and edges to GL, which is inert here.
using System;
using UnityEngine;

namespace ColliderView
{
	[Flags]
	public enum Options
	{
		None = 0,
		NoDepthTest = 1
	}

	public static class Display
	{
		public static bool IsSet(Options options, Options flag)
		{
			return (options & flag) == flag;
		}

		// Sets the colour of what is drawn next (with or without the depth test, alike on the inert GL);
		// false when it would be invisible, so nothing need be drawn.
		public static bool SetColor(Color color, float alpha, bool noDepthTest)
		{
			if (alpha <= 0f) {
				return false;
			}
			GL.Color(new Color(color.r, color.g, color.b, color.a * alpha));
			return true;
		}

		// Each triangle's three edges, as pairs of vertices for GL.LINES.
		public static void RenderWireframeTris(Vector3[] vertices, int[] indices)
		{
			for (int i = 0; i + 2 < indices.Length; i += 3) {
				Line(vertices[indices[i]], vertices[indices[i + 1]]);
				Line(vertices[indices[i + 1]], vertices[indices[i + 2]]);
				Line(vertices[indices[i + 2]], vertices[indices[i]]);
			}
		}

		// Each triangle's vertices, for GL.TRIANGLES.
		public static void RenderSolidTris(Vector3[] vertices, int[] indices)
		{
			for (int i = 0; i + 2 < indices.Length; i += 3) {
				Vertex(vertices[indices[i]]);
				Vertex(vertices[indices[i + 1]]);
				Vertex(vertices[indices[i + 2]]);
			}
		}

		static void Line(Vector3 a, Vector3 b)
		{
			Vertex(a);
			Vertex(b);
		}

		static void Vertex(Vector3 v)
		{
			GL.Vertex3(v.x, v.y, v.z);
		}
	}
}
