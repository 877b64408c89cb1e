/*
 * Lets a pooled projectile pick its sprite, tint and uniform scale by name. PoolObject_Start
 * builds name-to-value dictionaries once from parallel inspector lists, and SetParticleSprite
 * looks names up in them.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectileSprite : MonoBehaviour, IPoolRecycleable 
{
	public SpriteRenderer spriteRenderer;
	
	public List<Color> colors = new List<Color>();
	public List<string> colorNames = new List<string>();
	public List<Sprite> sprites = new List<Sprite>();
	public List<string> spriteNames = new List<string>();
	
	private string currentColor = string.Empty;
	private string currentSprite = string.Empty;
	private Dictionary<string, Color> colorDictionary = new Dictionary<string, Color>();
	private Dictionary<string, Sprite> spriteDictionary = new Dictionary<string, Sprite>();

	public void PoolObject_Warmup()
	{
	}
	
	public void PoolObject_Start()
	{
		if(colorDictionary.Count == 0)
		{
			// Lists of unequal length are skipped entirely, leaving the dictionary empty so the
			// build is tried again on the next PoolObject_Start; a duplicate name makes Add throw.
			if(colors.Count == colorNames.Count)
			{
				for(int i = 0; i < colorNames.Count; ++i)
				{
					colorDictionary.Add(colorNames[i], colors[i]);
				}
			}
		}
		
		if(spriteDictionary.Count == 0)
		{
			if(sprites.Count == spriteNames.Count)
			{
				for(int i = 0; i < spriteNames.Count; ++i)
				{
					spriteDictionary.Add(spriteNames[i], sprites[i]);
				}
			}
		}
	}

	public void PoolObject_OnDestroy()
	{
	}

	public void SetParticleSprite(string sprite, string color, float scale)
	{
		if(spriteRenderer != null)
		{	
			// An unknown name leaves the current colour or sprite unchanged, yet the requested
			// name is still recorded.
			if(colorDictionary.ContainsKey(color))
			{
				spriteRenderer.color = colorDictionary[color];
			}
			
			// A scale of 0 is treated as the default of 1.
			if(scale == 0)
			{
				scale = 1.0f;
			}
			
			transform.localScale = new Vector3(scale, scale, scale);
			
			currentColor = color;
			
			if(spriteDictionary.ContainsKey(sprite))
			{
				spriteRenderer.sprite = spriteDictionary[sprite];
			}
				
			currentSprite = sprite;
		}
	}
}
