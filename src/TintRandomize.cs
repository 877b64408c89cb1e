/*
 * Picks a random tint for the object's material each time the component is enabled. OnEnable
 * caches the renderer's material and the _TintColor property ID once, SetTint picks a color from
 * the array matching colorTintType, and OnDestroy destroys the cached material.
 */
using UnityEngine;

public class TintRandomize : MonoBehaviour
{
	public enum ColorTintType
	{
		LightGun = 0,
         HeavyGun = 1,
		 Flame = 2,
		 Explosive = 3,
         AntiArmour = 4,

	}

	private Material mat; //Our Material

	public Color[] LightGunColor; //Assign your colors here
    public Color[] HeavyGunColor;
    public Color[] FlameColor;
    public Color[] ExplosiveColor;
    public Color[] AntiArmourColor;

	public ColorTintType colorTintType = ColorTintType.LightGun;

	private int tintPropID = -1;
	private Color c = Color.white;


	void SetTint()
	{
		if (mat != null)
		{
			if (colorTintType == ColorTintType.LightGun)
			{
				// The integer Random.Range excludes its upper bound, so the index is 0, 1 or 2,
				// and each color array needs at least three entries.
				c = LightGunColor[Random.Range(0, 3)];
			}
                else if (colorTintType == ColorTintType.HeavyGun)
                {
                   c = HeavyGunColor[Random.Range(0, 3)];
                }
                else if (colorTintType == ColorTintType.Flame)
                {
                    c = FlameColor[Random.Range(0, 3)];
                }
                else if (colorTintType == ColorTintType.Explosive)
                {
                   c = ExplosiveColor[Random.Range(0, 3)];
                }
                else if (colorTintType == ColorTintType.AntiArmour)
                {
                    c = AntiArmourColor[Random.Range(0, 3)];
                }
			mat.SetColor(tintPropID, c);
		}
	}

	void OnEnable()
	{
		// Only the first enable looks up the renderer; later enables reuse the cached material and
		// just pick a new tint.
		if(mat == null)
		{
			Renderer r = GetComponent<Renderer>();
			if (r != null)
			{
				mat = r.material;
				tintPropID = Shader.PropertyToID("_TintColor");
			}
		}

		SetTint();
	}
	void OnDestroy()
	{
		if( mat != null )
		{
			Destroy(mat);
		}
	}
}
