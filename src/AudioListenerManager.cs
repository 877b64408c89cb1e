/*
 * Moves one AudioListener each frame so it follows the most recently added proxy, or parks it at
 * the world origin with no rotation when no proxies are registered. Proxies are inserted at the
 * front of the list, so removing the front proxy hands control back to the one registered before
 * it. Start gets or adds the listener on this object and subscribes to "OnSceneReady", whose
 * handler does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVATIA;

public class AudioListenerManager : MonoSingletonAuto<AudioListenerManager>
{
    #region Properties

    AudioListener audioListener = null;

    List<AudioListenerProxy> listenerProxies = new List<AudioListenerProxy>();

    #endregion // Properties

    #region Methods

    void Start()
    {
        audioListener = Helper.GetOrAddComponent<AudioListener>(gameObject);

        RegisterEventListeners();
    }

    void Update()
    {
        UpdateListener();
    }

    public void AddListenerProxy(AudioListenerProxy listenerProxy)
    {
        // Inserting at index 0 makes the newest proxy the one followed; the same proxy added twice
        // appears twice, and each removal takes out one occurrence.
        listenerProxies.Insert(0, listenerProxy);
    }

    public void RemoveListenerProxy(AudioListenerProxy listenerProxy)
    {
        listenerProxies.Remove(listenerProxy);
    }

    /// <summary>
    /// Copies world position and rotation from the front proxy's transform; runs from Update, so
    /// the listener lags nothing but the frame order of other scripts.
    /// </summary>
    void UpdateListener()
    {
        if (listenerProxies.Count == 0)
        {
            gameObject.transform.position = Vector3.zero;
            gameObject.transform.rotation = Quaternion.identity;

        }
        else
        {
            gameObject.transform.position = listenerProxies[0].gameObject.transform.position;
            gameObject.transform.rotation = listenerProxies[0].gameObject.transform.rotation;
        }

    }

    void RegisterEventListeners()
    {
        EventSet.EventDelegate OnDelegate = (mb, a) =>
        {
            OnSceneReady();
        };
        EventManager.AddListener("OnSceneReady", OnDelegate);
    }

    void OnSceneReady()
    {
    }

    #endregion // Methods
}
