using System;
using UnityEngine;

/// <summary>
/// A UIGrid row height or column width: a value and how it is read (UIGridUnitType).
/// </summary>
[Serializable]
public struct UIGridLength
{
	[SerializeField] float value;
	[SerializeField] UIGridUnitType unitType;

	/// <summary>
	/// A fixed length in layout units.
	/// </summary>
	public UIGridLength(float value) : this(value, UIGridUnitType.Pixel)
	{
	}

	public UIGridLength(float value, UIGridUnitType unitType)
	{
		this.value = value;
		this.unitType = unitType;
	}

	public float Value
	{
		get { return value; }
	}

	public UIGridUnitType GridUnitType
	{
		get { return unitType; }
	}
}
