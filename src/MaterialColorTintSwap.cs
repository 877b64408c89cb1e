/*
 * Holds five named tint colours and paints the one chosen by colorTintType into _TintColor. The
 * paint goes to this renderer and to every child renderer whose material name equals
 * weaponMaterial, which also gets _FresnelPower. The lookup table is built on the first
 * ApplyColour from the colour fields as they stand then. After SetColour the type is Unset, which
 * no table key matches, so the raw colour is used.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class MaterialColorTintSwap : MonoBehaviour
{
	public enum ColorTintType
	{
		Red,
		Blue,
		Green,
		Yellow,
		Purple,
		/// <summary>
		/// 999 is not a table key, so ApplyColour falls back to the stored colour c.
		/// </summary>
		Unset = 999
	}
	/// <summary>
	/// Lets values saved under the listed names load into these fields.
	/// </summary>
	[SerializeField, FormerlySerializedAs("FlameColor")]
	public Color Red;
	[SerializeField, FormerlySerializedAs("LightGunColor")]
	public Color Blue;
	[SerializeField, FormerlySerializedAs("HeavyGunColor")]
	public Color Green;
	[SerializeField, FormerlySerializedAs("ExplosiveColor")]
	public Color Yellow;
	[SerializeField, FormerlySerializedAs("AntiArmour")]
	public Color Purple;
	public MaterialColorTintSwap.ColorTintType colorTintType;
	private Dictionary<MaterialColorTintSwap.ColorTintType, Color> colorDictionary = new Dictionary<MaterialColorTintSwap.ColorTintType, Color>();
	private Color c = Color.white;
	public float weaponFresnel = 5f;
	public string weaponMaterial = "ATL_Weapons01_mat (Instance)";
	private void Start()
	{
	}
	private void InitialiseColorDictionary()
	{
		this.colorDictionary.Add(MaterialColorTintSwap.ColorTintType.Red, this.Red);
		this.colorDictionary.Add(MaterialColorTintSwap.ColorTintType.Blue, this.Blue);
		this.colorDictionary.Add(MaterialColorTintSwap.ColorTintType.Green, this.Green);
		this.colorDictionary.Add(MaterialColorTintSwap.ColorTintType.Yellow, this.Yellow);
		this.colorDictionary.Add(MaterialColorTintSwap.ColorTintType.Purple, this.Purple);
	}
	private void OnEnable()
	{
		this.ApplyColour();
	}

	public void SetColour(Color colour)
	{
		this.colorTintType = MaterialColorTintSwap.ColorTintType.Unset;
		this.c = colour;
	}

	public void ApplyColour()
	{
		// Built only once; a second build would throw on duplicate keys, and later edits to the
		// colour fields are not picked up.
		if (this.colorDictionary.Count == 0)
		{
			this.InitialiseColorDictionary();
		}
		if (this.colorDictionary.ContainsKey(this.colorTintType))
		{
			this.c = this.colorDictionary[this.colorTintType];
		}
		if (base.GetComponent<Renderer>() != null)
		{
			base.GetComponent<Renderer>().material.SetColor("_TintColor", this.c);
		}
		Renderer[] componentsInChildren = base.gameObject.GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			Renderer renderer = componentsInChildren[i];
			// Reading .material yields an instance whose name ends in " (Instance)", which the
			// default weaponMaterial includes.
			if (renderer.material.name == this.weaponMaterial)
			{
				renderer.material.SetColor("_TintColor", this.c);
				renderer.material.SetFloat("_FresnelPower", this.weaponFresnel);
			}
		}
	}
}
