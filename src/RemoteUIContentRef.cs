/*
 * Names remote UI content; valid only when contentID is non-empty.
 */
using UnityEngine;

public class RemoteUIContentRef : MonoBehaviour
{
    public string contentID;
    public string contentTarget;

    public bool HasValidContent()
    {
        return !string.IsNullOrEmpty(contentID);
    }
}
