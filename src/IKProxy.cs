/*
 * Relays the Animator's IK and root-motion callbacks, plus two animation-event calls, to C#
 * events, so other components can handle them without sitting on the animated object. With no
 * subscriber, each call does nothing.
 */
using UnityEngine;

public sealed class IKProxy : MonoBehaviour
{
    public delegate void OnAnimatorIKHandler(int layerIndex);
    public event OnAnimatorIKHandler onAnimatorIKEvent;

    public delegate void OnAnimatorMoveHandler();
    public event OnAnimatorMoveHandler onAnimatorMoveEvent;
	
    public delegate void OnEvent_ThrowGrenade(int i);

    public delegate void OnEvent_PlaySound(string s);

    public event OnEvent_ThrowGrenade onEvent_ThrowGrenade;
    public event OnEvent_PlaySound onEvent_PlaySound;

    void OnAnimatorIK(int layerIndex)
    {
        if (onAnimatorIKEvent != null)
            onAnimatorIKEvent(layerIndex);
    }

    /// <summary>
    /// Defining OnAnimatorMove makes Unity leave root-motion application to this script, so a
    /// subscriber has to apply it.
    /// </summary>
    void OnAnimatorMove()
    {
        if (onAnimatorMoveEvent != null)
            onAnimatorMoveEvent();
    }

    public void Event_ThrowGrenade(int i)
    {
        if (onEvent_ThrowGrenade != null)
            onEvent_ThrowGrenade(i);
    }

    public void AnimEventPlaySound(string s)
    {
        if (onEvent_PlaySound != null)
            onEvent_PlaySound(s);
    }
}
