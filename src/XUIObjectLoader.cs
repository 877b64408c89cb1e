using UnityEngine;
using System;

/// <summary>
/// Loads one card material asset at a time through the card material manager and releases it on
/// CleanUp or when a new path is requested.
/// </summary>
public class XUIObjectLoader
{
	private System.Action<AssetRef>		onLoadDelegate;
	private string			path				= string.Empty;
	private bool			isLoading			= false;
	private bool			isLoaded			= false;
	
	public XUIObjectLoader()
	{}

	/// Determine if the asset is currently in the process of being loaded.
	public bool GetIsLoading()
	{
		return this.isLoading;
	}
	
	/// Determine if the asset is currently loaded.
	public bool GetIsLoaded()
	{
		return this.isLoaded;
	}

	/// Load an asset from the specified path.
	public void LoadFromPath( string path, System.Action<AssetRef> onLoadDelegate )
	{
		// Requests made while a load is pending are dropped, not queued.
		if ( this.isLoading )
		{
			return;
		}

		// Asking again for the current path does nothing, even if that load failed.
		if ( this.path == path )
		{
			return;
		}
		
		CleanUp();
		
		this.path 		= path;
		this.isLoaded 	= false;
		this.isLoading 	= true;
		this.onLoadDelegate = onLoadDelegate;
		
		CardMaterialManager.Instance.LoadAsset( this.path, OnAssetlLoaded, CardDefinitionManager.CardGFXType.Small );			
	}

	/// Called after an asset is finished loading.
	private void OnAssetlLoaded( AssetRef aref )
	{
		this.isLoading = false;

		// A CleanUp during the load empties the path, so the result that arrives afterwards is
		// ignored.
		if ( string.IsNullOrEmpty( this.path ) )
		{
			return;
		}

		if ( aref.Asset != null )
		{
			// The delegate runs only when the manager accepts the asset; otherwise the asset is
			// unloaded.
			bool success = CardMaterialManager.Instance.AddAsset( aref.AssetPath );
			
			if ( success )
			{
				this.path 		= aref.AssetPath;
				this.isLoaded 	= true;
				
				if ( this.onLoadDelegate != null )
				{
					this.onLoadDelegate( aref );
				}
			}
			else
			{
		        CardMaterialManager.Instance.UnLoadAsset( aref.AssetPath );
			}
		}
		else
		{
			CardMaterialManager.Instance.UnLoadAsset( aref.AssetPath );
			CardMaterialManager.Instance.ClearLoadingFlag( aref.AssetPath );
		}
		
	}
	
	/// Called by ourselves to clean up the asset loader.
	public virtual void CleanUp()
	{
		// The path is released only while the manager still exists.
		if ( !string.IsNullOrEmpty( this.path ) && CardMaterialManager.ValidInstance() )
		{
			CardMaterialManager.Instance.RemoveAsset( this.path );
		}
		
		this.path = string.Empty;
		this.isLoaded = false;
	}
};
