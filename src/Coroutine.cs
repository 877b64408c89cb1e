/*
 * Wraps an enumerator coroutine so the caller can read a typed result. InternalRoutine steps the
 * inner routine, passes its yields on to Unity, and stores either a thrown exception or a result
 * for Value.
 */
using System;
using System.Collections;

public class Coroutine<T>
{
    public UnityEngine.Coroutine coroutine;

    T returnVal;
    Exception e;

    public bool Cancel { get; set; }

    public T Value
    {
        get
        {
            // A stored exception from the inner routine is rethrown on every read; until a result
            // is yielded the value is the type's default.
            if (e != null)
            {
                throw e;
            }
            return returnVal;
        }
    }

    public IEnumerator InternalRoutine(IEnumerator coroutine)
    {
        while (true)
        {
            try
            {
                if (Cancel || !coroutine.MoveNext())
                {
                    break;
                }
            }
            catch (Exception ex)
            {
                // The exception is kept rather than thrown so the wrapper ends quietly and Value
                // reports the failure instead.
                e = ex;
                break;
            }

            object yielded = coroutine.Current;
            // A value of the result type ends the routine and becomes its result
            if (yielded != null && yielded.GetType() == typeof(T))
            {
                returnVal = (T)yielded;
                yield break;
            }
            yield return coroutine.Current;
        }
    }
}
