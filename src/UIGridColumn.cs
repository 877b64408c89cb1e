using System;
using UnityEngine;

/// <summary>
/// One column of a UIGrid.
/// </summary>
[Serializable]
public sealed class UIGridColumn
{
	[SerializeField] UIGridLength width = new UIGridLength(1f, UIGridUnitType.Star);

	public UIGridLength Width
	{
		get { return width; }
		set { width = value; }
	}
}
