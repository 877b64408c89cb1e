using System;
using UnityEngine;

/// <summary>
/// One row of a UIGrid.
/// </summary>
[Serializable]
public sealed class UIGridRow
{
	[SerializeField] UIGridLength height = new UIGridLength(1f, UIGridUnitType.Star);

	public UIGridLength Height
	{
		get { return height; }
		set { height = value; }
	}
}
