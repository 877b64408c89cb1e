using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Atlases allow you to combine a lot of smaller textures into one larger one, reducing the number of draw calls.
/// </summary>

public sealed class UIAtlas : ScriptableObject
{
	public enum DeployType
	{
		Resource,
		AssetBundle
	};
	
	public DeployType assetDeployType = DeployType.Resource;
	public bool autoRebuildOnChange	 = true;	// Whether this atlas will try to update itself after import or after being downloaded
	public bool ensureAtlasIsSquare = true;		// Whether this atlas needs to be square for compatibility purposes
	
	[SerializeField] protected List<SpriteInfo> sprites = new List<SpriteInfo>(); // All sprites, ever
	
	[SerializeField] protected UILOD lodInfoSD = new UILOD(); // Info specific to SD lod
	[SerializeField] protected UILOD lodInfoHD = new UILOD(); // Info specific to HD lod
	
	/// <summary>
	/// Built lazily from sprites; rebuilt whenever its count differs from the sprite count.
	/// </summary>
	Dictionary<string, int> lookupNameToIndex = new Dictionary<string, int>();
	
	public void LoadMaterial()
	{
		GetActiveLOD().LoadMaterial(assetDeployType);
	}
	
	public void DestroyMaterial()
	{
		GetActiveLOD().DestroyMaterial();
	}
	
	public void ForceUnloadMaterial()
	{
		GetActiveLOD().ForceUnloadMaterial(assetDeployType);
	}
	
	public void ForceLoadMaterial()
	{
		GetActiveLOD().ForceLoadMaterial(assetDeployType);
	}
	
	public Material GetActiveMaterial( bool panicLoad = true )
	{
		return GetActiveLOD().GetMaterial(assetDeployType, panicLoad);
	}
	
	public UILOD GetActiveLOD()
	{
		// Any definition other than LOD_SD uses the HD info.
		return (UIManager.Definition == UIManager.DefinitionLevel.LOD_SD) ? GetLODInfoSD() : GetLODInfoHD();
	}
	
	public UILOD GetLODInfoSD() // Non-Indexer getter or setter for LOD info
	{
		return lodInfoSD;
	}
	
	public UILOD GetLODInfoHD() // Non-Indexer getter or setter for LOD info
	{
		return lodInfoHD;
	}

	public int GetSpriteCount()
	{
		return sprites.Count;
	}
	
	public List<string> GetSpriteNames()
	{
		List<string> list = new List<string>(sprites.Count);
		foreach (var item in sprites)
		{
				if (item != null)
				{
					// Null entries are skipped and the result is sorted by name, so positions here
					// do not match sprite indices.
					list.Add(item.name);
				}
		}
		list.Sort();
		return list;
	}

	public int GetSpriteIndex( string name )
	{
		if (!string.IsNullOrEmpty(name))
		{
			// A count mismatch is the only rebuild trigger, so renaming a sprite without clearing
			// the lookup leaves a stale name. Duplicate names map to the last index.
			if (lookupNameToIndex.Count != sprites.Count)
			{
				lookupNameToIndex.Clear();
				for (int i = 0; i < sprites.Count; ++i)
				{
					lookupNameToIndex[sprites[i].name] = i;		
				}
			}		
			
			int index = -1;
			if (lookupNameToIndex.TryGetValue(name, out index))
				return index;
		}
		
		return -1;
	}

	public SpriteInfo GetSpriteInfo( int index )
	{
		if (index >= 0 && index < sprites.Count)
			return sprites[index];
		
		return null;
	}

	public SpriteInfo GetNamedSpriteInfo(string name)
	{
		return GetSpriteInfo(GetSpriteIndex(name));
	}
	
	public SpriteUVs GetSpriteUVs( int index )
	{
		// Only the lower bound is checked here; the active LOD rejects indices past its own list.
		if (index >= 0)
		{
			UILOD lodInfo = GetActiveLOD();
			if (lodInfo != null)
			{
				return lodInfo.GetSpriteUVs(index);
			}
		}
			
		return null;
	}


	public SpriteUVs GetNamedSpriteUVs( string name )
	{
		return GetSpriteUVs(GetSpriteIndex(name));
	}
	
	public void AddNewSprite(string name)
	{
		SpriteInfo newSprite = new SpriteInfo();
		newSprite.name = name;
		sprites.Add(newSprite);
		
		// Sprites and both LOD UV lists must stay the same length and order, since a sprite's
		// index addresses its UVs.
		GetLODInfoSD().spriteUVs.Add(new SpriteUVs());
		GetLODInfoHD().spriteUVs.Add(new SpriteUVs());
		
		lookupNameToIndex.Clear(); // Flag it for update when it's next used
	}
	
	public void DeleteSprite(string name)
	{
		int index = sprites.FindIndex(x=>x.name == name);
		if (index >= 0)
		{
			sprites.RemoveAt(index);
			// Removes the same index from both LOD lists to keep them aligned with sprites.
			GetLODInfoSD().spriteUVs.RemoveAt(index);
			GetLODInfoHD().spriteUVs.RemoveAt(index);
			
			lookupNameToIndex.Clear(); // Flag it for update when it's next used
		}
	}
	
	/// <summary>
	/// The only reason to use this would be if you're doing something goofy with the atlas such as changing
	/// some UI definitions dynamically
	/// </summary>
	public void ClearNameLookup()
	{
		lookupNameToIndex.Clear(); // Flag it for update when it's next used
	}
	
	/// <summary>
	/// Border fractions are relative to the sprite's size in pixels. A 0.25 left border on a sprite
	/// 0.5 wide in a 1024 texture gives 128.
	/// </summary>
	public RectOffset GetBorderSizeInPixels(SpriteInfo info, SpriteUVs uvs)
	{
		// Without a loaded material or a Texture2D the border is all zeros.
		RectOffset  border = new RectOffset();
		// May load the material as a side effect, since panicLoad defaults to true.
		Material	mat = GetActiveMaterial();

		if (mat != null)
		{
			Texture2D tex = mat.mainTexture as Texture2D;
			if (tex != null)
			{
				float width = tex.width;
				float height = tex.height;
				
				float sw = uvs.width * width;
				float sh = uvs.height * height;
				
				border.left		= Mathf.RoundToInt(info.borderLeft*sw);
				border.top		= Mathf.RoundToInt(info.borderTop*sh);
				border.right	= Mathf.RoundToInt(info.borderRight*sw);
				border.bottom	= Mathf.RoundToInt(info.borderBottom*sh);			
			}
		}

		return border;
	}
	
	public RectOffset GetInnerMarginSizeInPixels(SpriteInfo info, SpriteUVs uvs)
	{
		RectOffset  border = new RectOffset();
		Material	mat = GetActiveMaterial();

		if (mat != null)
		{
			Texture2D tex = mat.mainTexture as Texture2D;
			if (tex != null)
			{
				float width = tex.width;
				float height = tex.height;
				
				float sw = uvs.width * width;
				float sh = uvs.height * height;
				
				border.left		= Mathf.RoundToInt(info.innerMarginLeft*sw);
				border.top		= Mathf.RoundToInt(info.innerMarginTop*sh);
				border.right	= Mathf.RoundToInt(info.innerMarginRight*sw);
				border.bottom	= Mathf.RoundToInt(info.innerMarginBottom*sh);			
			}
		}
		return border;
	}
	
	public Size GetSizeInPixels(SpriteUVs uvs)
	{
		Size size = new Size();
		Material mat = GetActiveMaterial();
		if (mat != null)
		{
			Texture2D tex = mat.mainTexture as Texture2D;
			if (tex != null)
			{
				// UVs are fractions of the texture, so width 0.25 in a 2048 texture gives 512
				// pixels.
				size.width = Mathf.RoundToInt(uvs.width * tex.width);
				size.height = Mathf.RoundToInt(uvs.height * tex.height);
			}
		}
		return size;
	}

	
	[Serializable]
	public sealed class SpriteInfo
	{
		public float borderLeft;
		public float borderRight;
		public float borderTop;
		public float borderBottom;
		
		public float innerMarginLeft;
		public float innerMarginRight;
		public float innerMarginTop;
		public float innerMarginBottom;
		
		public string name = string.Empty;
		public string textureGUID = string.Empty;
	}
	
	[Serializable]
	public sealed class SpriteUVs
	{
		public float	left	= 0;
		public float	top	= 0;
		public float	right	= 1f;
		public float	bottom	= 1f;
		public int		sourceWidth;
		public int		sourceHeight;
		
		/// <summary>
		/// Setting width or height moves only the right or bottom edge; left and top stay fixed.
		/// </summary>
		public float	width	{
			get { return right-left; }
			set { right = left+value; }
		}
		
		public float	height	{
			get { return bottom-top; }
			set { bottom = top+value; }
		}
		
	}
	
	[Serializable]
	public sealed class UILOD
	{
		public string			materialResourcePath = string.Empty; // a load path to a resource
		public string			materialAssetPath = string.Empty; 	// a load path to an asset bundle
		public int				maxTextureSize = 2048; // Max size of final atlas texture
		public int				texturePadding = 2; // Empty pixels to put around each image

		public List <SpriteUVs> spriteUVs = new List<SpriteUVs>(); // Doing this as a list of SpriteUVs has the risk that its out of sync with the sprite names
		
		[NonSerialized] Material		_lodMaterial;
		[NonSerialized] bool				lodMaterialLocked = false;
		[NonSerialized] AssetRef	materialAssetRef = null;

		public void LoadMaterial (DeployType deploy)
		{
			if (_lodMaterial == null)
			{
				if (deploy == DeployType.Resource)
				{
					_lodMaterial = Resources.Load(materialResourcePath, typeof(Material)) as Material;
				}
				else 
				{
					// Keeps the asset reference so a forced unload can release it later.
					_lodMaterial = LoadAtlasFromAssetBundle(materialAssetPath);
				}
			}
		}
		private Material LoadAtlasFromAssetBundle(string path)
		{
			materialAssetRef = AssetManager.LoadAsset(path, false);
			return materialAssetRef.Asset as Material;
		}
		
		public void DestroyMaterial()
		{
			_lodMaterial = null;
		}
		
		public void ForceUnloadMaterial (DeployType deploy)
		{
			if (_lodMaterial != null)
			{
				// While locked, GetMaterial returns null instead of reloading, until
				// ForceLoadMaterial clears the lock.
				lodMaterialLocked = true;
				if (deploy == DeployType.Resource)
				{
					Resources.UnloadAsset(_lodMaterial);
				}
				else if (materialAssetRef != null)
				{
					materialAssetRef.UnloadAsset();
					materialAssetRef = null;
				}
				_lodMaterial = null;
				lodMaterialLocked = true;
			}
		}
		
		public void ForceLoadMaterial (DeployType deploy)
		{
			lodMaterialLocked = false;
			LoadMaterial(deploy);
		}
		
		public Material GetMaterial(DeployType deploy, bool loadMaterial = true)
		{
			// The lock blocks only reloading; a material that is already loaded is still returned.
			if (_lodMaterial == null && lodMaterialLocked)
				return null;
			
			if (_lodMaterial == null && loadMaterial)
				LoadMaterial(deploy);
			
			return _lodMaterial;
		}
		
		public SpriteUVs GetSpriteUVs( int index )
		{
			if (index >= 0 && index < spriteUVs.Count)
				return spriteUVs[index];
			
			return null;
		}
	}
}
