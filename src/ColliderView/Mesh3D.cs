/*
 * Draws a mesh collider's shared mesh in world space with immediate-mode GL, first as edge lines
 * and then as filled triangles; each pass is skipped when Display.SetColor returns false.
 */
using UnityEngine;

namespace ColliderView
{
    internal static class Mesh3D
    {
        public static void Render(MeshCollider collider, Color edgeColor, Color faceColor,
                                  Options options = Options.None,
                                  float edgeAlpha = 1.0f, float faceAlpha = 0.2f)
        {
            var bNoDepthTest = Display.IsSet(options, Options.NoDepthTest);
            var indices = collider.sharedMesh.triangles;
            var verticesLocal = collider.sharedMesh.vertices;

            var t = collider.transform;
            // Each vertex is transformed once so both passes share world positions, since
            // triangles reference the same vertices repeatedly through indices.
            var verticesGlobal = new Vector3[verticesLocal.Length];
            for (int i = 0; i < verticesLocal.Length; i++) {
                verticesGlobal[i] = t.TransformPoint(verticesLocal[i]);
            }

            // By default, edges use alpha 1.0 and faces use alpha 0.2.
            if (Display.SetColor(edgeColor, edgeAlpha, bNoDepthTest)) {
                GL.Begin(GL.LINES);
                Display.RenderWireframeTris(verticesGlobal, indices);
                GL.End();
            }
            if (Display.SetColor(faceColor, faceAlpha, bNoDepthTest)) {
                GL.Begin(GL.TRIANGLES);
                Display.RenderSolidTris(verticesGlobal, indices);
                GL.End();
            }
        }
    }
}
