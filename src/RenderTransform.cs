using System;
using UnityEngine;

/// <summary>
/// The render transform of a UI element, applied after layout: an offset in pixels (y grows
/// downward), a rotation in degrees, a scale and a skew, all about the pivot. The pivot is a
/// fraction of the element's size, (0,0) being its top-left corner.
/// </summary>
[Serializable]
public sealed class RenderTransform
{
	public Vector2 offset = Vector2.zero;
	public Vector3 rotation = Vector3.zero;
	public Vector2 scale = Vector2.one;
	public Vector2 pivot = Vector2.zero;
	public Vector2 skew = Vector2.zero;
}
