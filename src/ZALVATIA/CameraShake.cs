/*
 * Shakes a set of transforms by following a timeline-animated proxy. Start registers a range
 * callback on the TimelineController of the same GameObject and finds the ProxyGameObject child.
 * ApplyCameraShake plays a named range, restores any earlier targets and records the new targets,
 * scales and start positions. Each range callback offsets every target from its start position by
 * the proxy's local position, scaled per target and globally and rotated into the target's
 * orientation, and Update restores and forgets the targets once the range stops.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVATIA;

namespace ZALVATIA
{
    public sealed class CameraShake : MonoBehaviour
    {
        TimelineController timelineController;
        Transform shakeProxyTransform;
        TimelineRangeEntry activeTimelineRange;
        /// <summary>
        /// Parallel lists indexed together; RangeCallback reads a scale per target index, so the
        /// scales list must be at least as long as the targets list.
        /// </summary>
        List<Transform> activeTargetTransforms = new List<Transform>();
        List<Vector3> initialPositions = new List<Vector3>();
        List<Vector3> activeTargetScales = new List<Vector3>();

        public Vector3 globalScale = Vector3.one;

        void Start()
        {
            timelineController = GetComponent<TimelineController>();
            if (timelineController != null)
            {
                timelineController.RangeCallback = new TimelineController.RangeCallbackDelegate(RangeCallback);

				shakeProxyTransform = transform.Find("ProxyGameObject");
            }
        }

        void Update()
        {
            UpdateRange();

        }

        public void ApplyCameraShake(List<Transform> targetTransforms, List<Vector3> targetScales, string rangeName)
        {
            // Nothing is recorded if the range does not start.
            if (timelineController.PlayRange(rangeName, false))
            {
                activeTimelineRange = timelineController.ActiveRange;

                // Earlier targets are put back before the lists are cleared, since restoring needs
                // their saved positions.
                ReleaseTransforms();

                initialPositions.Clear();
                activeTargetTransforms.Clear();
                activeTargetScales.Clear();

                activeTargetTransforms.AddRange(targetTransforms);
                activeTargetScales.AddRange(targetScales);

                foreach (Transform xform in targetTransforms)
                {
                    initialPositions.Add(xform.position);
                }
            }
        }

        public void ReleaseTransforms()
        {
            for (int i = 0; i < activeTargetTransforms.Count; i++)
            {
                // Leaves initialPositions filled; both callers clear it afterwards.
                activeTargetTransforms[i].position = initialPositions[i];
            }

            activeTargetTransforms.Clear();
            activeTargetScales.Clear();
        }

        void RangeCallback(ZALVATIA.TimelineRangeCallbackData cbData)
        {
            if (activeTargetTransforms.Count > 0)
            {
                for (int i = 0; i < activeTargetTransforms.Count; i++)
                {
                    Vector3 offsetPosition = shakeProxyTransform.localPosition;
                    // E.g. proxy local (1,0,0), target scale (2,1,1) and globalScale one give
                    // (2,0,0), which is then turned by the target's rotation and added to its
                    // start position.
                    offsetPosition.Scale(activeTargetScales[i]);
                    offsetPosition.Scale(globalScale);

                    offsetPosition = activeTargetTransforms[i].rotation * offsetPosition;

					activeTargetTransforms[i].position = initialPositions[i] + offsetPosition;
                }
            }
        }

        void UpdateRange()
        {
            // When the timeline range ends, targets are moved back to their start positions
            // and then forgotten.
            if (activeTimelineRange != null && timelineController.ActiveRange == null)
            {
                activeTimelineRange = null;
                ReleaseTransforms();
                initialPositions.Clear();
            }
        }
    }
}
