/*
 * Collapses a transform's lossy world scale into scalar factors: either the largest axis, or a
 * capsule's radius and height factors.
 */
using UnityEngine;

namespace ColliderView
{
    internal static class CV_Common
    {
        public static float ObjectMaxScale(Transform xform)
        {
            var scale = xform.lossyScale;
            float[] components = { scale.x, scale.y, scale.z };

            return Mathf.Max(components);
        }

        public static void CapsuleObjectScale(Transform xform, out float radiusScale, out float cylinderScale)
        {
            var scale = xform.lossyScale;
            // Scale (2,5,3) gives radius 3, cylinder 5.
            radiusScale = Mathf.Max(scale.x, scale.z);
            cylinderScale = scale.y;
        }
    }
}
