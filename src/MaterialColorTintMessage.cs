/*
 * Passes one tint choice to every MaterialColorTintSwap under this object, inactive ones included.
 * The swap list is filled lazily when empty, or rebuilt by RefreshSwapList. The SetElement
 * overloads turn an element, an uppercase name or a raw colour into work for each swap. The named
 * forms push only when the type differs from previousColorTintType.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialColorTintMessage : MonoBehaviour
{
	public List<MaterialColorTintSwap> colorTintList = new List<MaterialColorTintSwap>();
	public MaterialColorTintSwap.ColorTintType colorTintType;
	public MaterialColorTintSwap.ColorTintType previousColorTintType = MaterialColorTintSwap.ColorTintType.Unset;
	private void Start()
	{
		this.InitialiseColourLists();
	}
	private void InitialiseColourLists()
	{
		// A list that is already filled, including one set in the inspector, is kept, so swaps
		// added later are missed until RefreshSwapList runs.
		if (this.colorTintList.Count == 0)
		{
			MaterialColorTintSwap[] componentsInChildren = base.GetComponentsInChildren<MaterialColorTintSwap>(true);
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				MaterialColorTintSwap materialColorTintSwap = componentsInChildren[i];
				this.colorTintList.Add(materialColorTintSwap);
				// Children take the current type here but are not repainted until something calls
				// ApplyColour.
				materialColorTintSwap.colorTintType = this.colorTintType;
			}
			// Unset never equals a named type, so the next named SetElement always repaints.
			this.previousColorTintType = MaterialColorTintSwap.ColorTintType.Unset;
		}
	}
	/// <summary>
	/// previousColorTintType is left alone here, so a SetElement with the current type after a
	/// refresh does not repaint the newly found swaps.
	/// </summary>
	public void RefreshSwapList()
	{
		this.colorTintList.Clear();
		MaterialColorTintSwap[] componentsInChildren = base.GetComponentsInChildren<MaterialColorTintSwap>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			MaterialColorTintSwap materialColorTintSwap = componentsInChildren[i];
			this.colorTintList.Add(materialColorTintSwap);
			materialColorTintSwap.colorTintType = this.colorTintType;
		}
	}
	/// <summary>
	/// Each swap repaints with its own colorTintType, which may differ from this component's.
	/// </summary>
	public void ApplyColours()
	{
		foreach (MaterialColorTintSwap materialColorTintSwap in this.colorTintList)
		{
			materialColorTintSwap.ApplyColour();
		}
	}
	/// <summary>
	/// Calling SetElement(RED) twice repaints only once; the second call finds the type unchanged.
	/// </summary>
	public void SetElement(DamageHandlerBase.DamageElement damageElement)
	{
		this.InitialiseColourLists();
		switch (damageElement)
		{
		case DamageHandlerBase.DamageElement.RED:
			this.colorTintType = MaterialColorTintSwap.ColorTintType.Red;
			break;
		case DamageHandlerBase.DamageElement.BLUE:
			this.colorTintType = MaterialColorTintSwap.ColorTintType.Blue;
			break;
		case DamageHandlerBase.DamageElement.GREEN:
			this.colorTintType = MaterialColorTintSwap.ColorTintType.Green;
			break;
		case DamageHandlerBase.DamageElement.YELLOW:
			this.colorTintType = MaterialColorTintSwap.ColorTintType.Yellow;
			break;
		case DamageHandlerBase.DamageElement.PURPLE:
			this.colorTintType = MaterialColorTintSwap.ColorTintType.Purple;
			break;
		// Any other element value leaves the type and every swap unchanged.
		default:
			return;
		}
		if (this.previousColorTintType != this.colorTintType)
		{
			foreach (MaterialColorTintSwap materialColorTintSwap in this.colorTintList)
			{
				materialColorTintSwap.colorTintType = this.colorTintType;
				materialColorTintSwap.ApplyColour();
			}
			this.previousColorTintType = this.colorTintType;
		}
	}
	/// <summary>
	/// Matching is exact and case-sensitive: "Red" or "red" falls to the default case and does
	/// nothing.
	/// </summary>
	public void SetElement(string colour)
	{
		if (this.colorTintList.Count == 0)
		{
			this.InitialiseColourLists();
		}
		switch (colour)
		{
		case "RED":
			this.colorTintType = MaterialColorTintSwap.ColorTintType.Red;
			break;
		case "BLUE":
			this.colorTintType = MaterialColorTintSwap.ColorTintType.Blue;
			break;
		case "GREEN":
			this.colorTintType = MaterialColorTintSwap.ColorTintType.Green;
			break;
		case "YELLOW":
			this.colorTintType = MaterialColorTintSwap.ColorTintType.Yellow;
			break;
		case "PURPLE":
			this.colorTintType = MaterialColorTintSwap.ColorTintType.Purple;
			break;
		default:
			return;
		}
		if (this.previousColorTintType != this.colorTintType)
		{
			foreach (MaterialColorTintSwap materialColorTintSwap in this.colorTintList)
			{
				materialColorTintSwap.colorTintType = this.colorTintType;
				materialColorTintSwap.ApplyColour();
			}
			this.previousColorTintType = this.colorTintType;
		}
	}
	public void SetElement(Color colour)
	{
		if (this.colorTintList.Count == 0)
		{
			this.InitialiseColourLists();
		}
		// Both fields become Unset, so the next named SetElement always counts as a change.
		this.colorTintType = MaterialColorTintSwap.ColorTintType.Unset;
		this.previousColorTintType = this.colorTintType;
		foreach (MaterialColorTintSwap materialColorTintSwap in this.colorTintList)
		{
			// SetColour marks each swap Unset, so ApplyColour keeps the raw colour instead of
			// looking up a named one.
			materialColorTintSwap.SetColour(colour);
			materialColorTintSwap.ApplyColour();
		}
	}
}
