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

	private HashSet<string> remoteAssets = new HashSet<string>();

	public void RegisterRemoteAsset(string assetID, ContentType type, string hash, string url)
	{
		remoteAssets.Add(assetID);
	}

	public bool HasRemoteAsset(string assetID)
	{
		return remoteAssets.Contains(assetID);
	}
}
