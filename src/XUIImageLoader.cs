using UnityEngine;

/// <summary>
/// Puts the loaded material on a bound image and puts back the image's earlier material on CleanUp.
/// </summary>
public sealed class XUIImageLoader : XUIObjectLoader
{
	private UIImage				uiImage					= null;
	private bool				handleImageVisibility	= false;
	private Material			originalMaterial		= null;
	private Material			newMaterial				= null;
	private System.Action		onLoadedDelegate		= null;

	public XUIImageLoader()
	{}
	
	/// Allow the image to be associated with a UIImage object.
	public void Bind( UIImage uiImage, bool handleImageVisibility = false )
	{
		this.uiImage = uiImage;
		
		this.handleImageVisibility = handleImageVisibility;
		
		if ( this.handleImageVisibility )
		{
			this.uiImage.Visibility = UIElement.VisibilityType.Hidden;
		}
	}

	/// Load an image from the specified path.
	public void LoadFromPath( string path, System.Action onLoadedDelegate = null )
	{
		this.onLoadedDelegate = onLoadedDelegate;

		// Callers give the path without its extension; ".mat" is always added.
		LoadFromPath( path + ".mat", OnObjectLoaded );
	}

	/// Called by the XUIObjectLoader to notify us that the asset was loaded.
	private void OnObjectLoaded( AssetRef assetRef )
	{
		originalMaterial = null;
		Material sourceMaterial = assetRef.Asset as Material;
		// Works on its own copy of the material, so changes to it leave the shared asset
		// untouched; CleanUp destroys this copy.
		newMaterial = ( sourceMaterial != null ) ? new Material( sourceMaterial ) : null;

		if ( newMaterial != null )
		{
			if ( uiImage != null )
			{
				originalMaterial = uiImage.ImageMaterial;
				
				uiImage.Type = UIImage.ImageType.Material;
				uiImage.ImageMaterial = newMaterial;
				
				if ( handleImageVisibility )
				{
					uiImage.Visibility = UIElement.VisibilityType.Visible;
				}

				// The callback runs only when an image is bound; it is dropped after each load
				// either way.
				if ( onLoadedDelegate != null )
				{
					onLoadedDelegate();
				}
			}
		}
		else
		{
			Debug.LogError( "Material Asset is Null!" );
		}

		this.onLoadedDelegate = null;
	}

	/// Called by ourselves to clean up the asset loader.
	public override void CleanUp()
	{
		// The earlier material is put back only if a copy was made, so an image whose load never
		// finished keeps what it had.
		if ( newMaterial != null )
		{
			Object.Destroy( newMaterial );
			newMaterial = null;
			
			if ( uiImage != null )
			{
				uiImage.ImageMaterial = originalMaterial;
			}
		}
		
		base.CleanUp();
	}
};
