using System.Collections.Generic;

/// <summary>
/// Registry of content served from a URL rather than shipped in the content packages (e.g. offer
/// images), keyed by an asset id.
/// </summary>
public class RemoteContentManager : MonoSingletonAuto<RemoteContentManager>
{
	public enum ContentType
	{
		texture
	}

	private sealed class RemoteAsset
	{
		public ContentType type;
		public string hash;
		public string url;
	}

	private Dictionary<string, RemoteAsset> remoteAssets = new Dictionary<string, RemoteAsset>();

	/// <summary>
	/// Registering an id again replaces its entry. hash may be empty when the content carries none.
	/// </summary>
	public void RegisterRemoteAsset(string assetID, ContentType type, string hash, string url)
	{
		RemoteAsset remoteAsset = new RemoteAsset();
		remoteAsset.type = type;
		remoteAsset.hash = hash;
		remoteAsset.url = url;
		remoteAssets[assetID] = remoteAsset;
	}

	public bool HasRemoteAsset(string assetID)
	{
		return remoteAssets.ContainsKey(assetID);
	}
}
