/*
 * Copies a character joint's anchors, axes, twist and swing limits onto another joint, leaving its
 * other settings unchanged.
 */
using UnityEngine;

public static class JointHelpers
{
	public static void CopyCharacterJoint(this CharacterJoint src, CharacterJoint dst)
	{
		dst.anchor = src.anchor;
		dst.axis = src.axis;
		dst.connectedAnchor = src.connectedAnchor;
		dst.swingAxis = src.swingAxis;
		dst.lowTwistLimit = src.lowTwistLimit;
		dst.highTwistLimit = src.highTwistLimit;
		dst.swing1Limit = src.swing1Limit;
		dst.swing2Limit = src.swing2Limit;
		// The destination joint gets the same connected body as the source.
		dst.connectedBody = src.connectedBody;
	}
}
