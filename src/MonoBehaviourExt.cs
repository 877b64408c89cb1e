/*
 * Starts a coroutine on a MonoBehaviour through a Coroutine<T> wrapper that keeps Unity's handle,
 * so callers can yield on it and then read the typed result; one method is an extension, the other
 * a plain call.
 */
using System.Collections;
using UnityEngine;

public static class MonoBehaviourExt
{
    public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour obj, IEnumerator coroutine)
    {
        var coroutineObject = new Coroutine<T>();
        coroutineObject.coroutine = obj.StartCoroutine(coroutineObject.InternalRoutine(coroutine));
        return coroutineObject;
    }

    public static Coroutine<T> StartCoroutineExt<T>(MonoBehaviour obj, IEnumerator coroutine)
    {
        var coroutineObject = new Coroutine<T>();
        coroutineObject.coroutine = obj.StartCoroutine(coroutineObject.InternalRoutine(coroutine));
        return coroutineObject;
    }
}
