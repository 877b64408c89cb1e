/*
 * A serializable bundle of trail emission and simplification settings, with no behaviour beyond
 * copying; none of its values are read here.
 */
using UnityEngine;

//========================================================================
//========================================================================
[System.Serializable]
public sealed class TrailFullProperties
{
	public bool  simulateDestroy = false;
	public bool  simulateCreate  = false;
	public bool  emit = true;
	public float lifeTime = 1.0f;
	public float maxAngle = 2f;
	public float minVertexDistance = 0.1f;
	public float maxVertexDistance = 1.0f;
	public float optimizeAngleInterval = 0.1f;
	public float optimizeDistanceInterval = 0.05f;
	public int   optimizeCount = 30;
	
	/// <summary>
	/// Copies all ten fields one by one. A field added to the class must also be added here, or
	/// copies will keep the old value.
	/// </summary>
	public void CopyFrom(TrailFullProperties rhs)
	{
		this.emit = rhs.emit;
		this.simulateDestroy = rhs.simulateDestroy;
		this.simulateCreate  = rhs.simulateCreate;
		this.lifeTime = rhs.lifeTime;
		this.maxAngle = rhs.maxAngle;
		this.minVertexDistance = rhs.minVertexDistance;
		this.maxVertexDistance = rhs.maxVertexDistance;
		this.optimizeAngleInterval = rhs.optimizeAngleInterval;
		this.optimizeDistanceInterval = rhs.optimizeDistanceInterval;
		this.optimizeCount = rhs.optimizeCount;
	}
};
