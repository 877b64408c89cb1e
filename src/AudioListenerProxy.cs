/*
 * Registers its object with the listener manager while enabled, so the listener follows it; on
 * disable it unregisters only when ValidInstance reports a manager.
 */
using UnityEngine;


public class AudioListenerProxy : MonoBehaviour
{
    #region Methods 

    void OnEnable()
    {
        MonoSingletonAuto<AudioListenerManager>.Instance.AddListenerProxy(this);
    }

    void OnDisable()
    {
        if (MonoSingletonAuto<AudioListenerManager>.ValidInstance())
        {
            MonoSingletonAuto<AudioListenerManager>.Instance.RemoveListenerProxy(this);
        }

    }

    #endregion // Methods
}
