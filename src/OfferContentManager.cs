/*
 * Loads the offer content list from a server data file, indexes it by uid, and registers each
 * offer's content images with RemoteContentManager as textures under a composed
 * "<friendlyID>:<assetKey>" ID. The callback passed by LoadData2 parses the JSON with
 * ZALVATIAJson, then rebuilds the uid map and registers images in that order, and logs any
 * exception instead of rethrowing it. ValidateContentID looks up the same composed ID that
 * CreateContentID builds.
 */
using System;
using System.Collections.Generic;

public class OfferContentManager : MonoSingletonAuto<OfferContentManager>
{

  private string[] activeContentIDs;

  public class OfferContent
  {
    public string friendlyID;
    public string contentID;
    public string uid;
    public string dialogID;
    public string[] contentImages;
    public string[] textMapping;
    public string languageID;

    private Dictionary<string, string> resolvedTextMapping;

    /// <summary>
    /// Builds the lookup on the first call only, so later edits to textMapping are not seen. A
    /// two-part entry "block:keys" is stored under "TextBlock:block" and a three-part
    /// "prefix:block:keys" under "prefix_TextBlock:block"; other shapes are skipped, and a later
    /// duplicate overwrites an earlier one. Unmapped keys come back unchanged; for example, the
    /// entry "title:OFFER_T" makes GetTextKey("TextBlock:title") return "OFFER_T".
    /// </summary>
    public string GetTextKey(string controlKey)
    {
      if (resolvedTextMapping == null)
      {
        resolvedTextMapping = new Dictionary<string, string>();
        foreach (string mapping in textMapping)
        {
          string[] values = mapping.Split(':');
          if (values.Length == 2)
          {
            // specific
            string composedTextBlock = "TextBlock:" + values[0];
            string controlKeys = values[1];
            resolvedTextMapping[composedTextBlock] = controlKeys;
          }

          if (values.Length == 3)
          {
            // generic
            string composedTextBlock = values[0] + "_TextBlock:" + values[1];
            string controlKeys = values[2];
            resolvedTextMapping[composedTextBlock] = controlKeys;
          }
        }
      }

      if (!resolvedTextMapping.ContainsKey(controlKey))
        return controlKey;
      return resolvedTextMapping[controlKey];
    }
  }

  private List<OfferContent> offerContentList = new List<OfferContent>();
  private Dictionary<string, OfferContent> offerContentMap = new Dictionary<string, OfferContent>();

  public void LoadData2()
  {
    MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("OfferContent.JSON", (data) =>
    {
      try
      {
        // If parsing throws, the previous list and map stay in place; a throw after this
        // assignment leaves the new list paired with a cleared or partly rebuilt map.
        offerContentList = ZALVATIAJson.ToObject<List<OfferContent>>(data, ZALVATIAJson.JsonLib.UnityJson);
        BuildContentMap();
        RegisterRemoteContent();
      }
      catch (Exception e)
      {
        UnityEngine.Debug.LogError(e.ToString());
      }
    });
  }

  private void BuildContentMap()
  {
    offerContentMap.Clear();

    foreach (OfferContent item in offerContentList)
    {
      // When two items share a uid, the later one wins.
      offerContentMap[item.uid] = item;
    }
  }

  private void RegisterRemoteContent()
  {
    string baseURL = MetaConstsManager.metaConsts.offerContentURL;

    foreach (OfferContent item in offerContentList)
    {
      foreach (string contentImageDef in item.contentImages)
      {
        // key to the asset, and url...
        string[] defParams = contentImageDef.Split(':');
        // Each entry is expected in the form "assetKey:url".
        string assetKey = defParams[0];
        string url = defParams[1];

        // the idea is to compose our friendly object id like this
        // <offer friendlyID>:<content assetID>
        // so in the UI we can use local assets transparently

        // Create a new asset id entry that is a tuple of (offer, key)
        string composedAssetID = CreateContentID(item.friendlyID, assetKey);

        if (UIManager.Definition == UIDefinition.HD)
        {
          url = url.Replace(".png", "@2x.png");
          url = url.Replace(".jpg", "@2x.jpg");
        }

        // For example, contentID "c1" and url "banner.png" give baseURL + "/c1/banner.png".
        string finalURL = baseURL + "/" + item.contentID + "/" + url;
        MonoSingletonAuto<RemoteContentManager>.Instance.RegisterRemoteAsset(composedAssetID, RemoteContentManager.ContentType.texture, string.Empty, finalURL);
      }

    }
  }

  public string CreateContentID(string friendlyID, string key)
  {
    return friendlyID + ":" + key;
  }

  public bool ValidateContentID(string friendlyID, string key)
  {
    string composedAssetID = CreateContentID(friendlyID, key);
    return MonoSingletonAuto<RemoteContentManager>.Instance.HasRemoteAsset(composedAssetID);
  }

  public OfferContent GetOfferContentByFriendlyID(string id)
  {
    // Linear search by friendlyID rather than the uid map; returns the first match, or null when
    // none matches.
    return offerContentList.Find(x => x.friendlyID == id);
  }
}
