using System.Collections.Generic;
using System.Threading;
using UnityEngine;

// ReSharper disable once CheckNamespace
public static class MECExtensionMethods2
{
    /// <summary>
    /// Makes the coroutine and all inner coroutines cancelable from the outside.
    /// </summary>
    /// <param name="coroutine">Coroutine which should become cancelable</param>
    /// <param name="gameObject">GameObject from which killing should be determined</param>
    /// <returns>Cancelable coroutine</returns>
    public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject)
    {
        // Off the main thread, the loop keeps yielding the current value without advancing the
        // coroutine or touching the GameObject. On the main thread, a null, destroyed or inactive
        // object ends the loop before MoveNext, so the wrapped coroutine takes no further step.
        while (BraroNia.Services.Accounts.MEC.Timing.MainThread != Thread.CurrentThread
               || (gameObject && (gameObject.activeInHierarchy) && coroutine.MoveNext()))
        {
            yield return coroutine.Current;
        }
    }

    /// <summary>
    /// Makes the coroutine and all inner coroutines cancelable from the outside.
    /// </summary>
    /// <param name="coroutine">Coroutine which should become cancelable</param>
    /// <param name="gameObject1">GameObject A from which killing should be determined</param>
    /// <param name="gameObject2">GameObject B from which killing should be determined</param>
    /// <returns>Cancelable coroutine</returns>
    public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject1, GameObject gameObject2)
    {
        // Both objects must exist and be active in the hierarchy; either one failing stops the
        // coroutine.
        while (BraroNia.Services.Accounts.MEC.Timing.MainThread != Thread.CurrentThread
               || (gameObject1 && gameObject1.activeInHierarchy
               && gameObject2 && (gameObject2.activeInHierarchy)
               && coroutine.MoveNext()))
        {
            yield return coroutine.Current;
        }
    }

    /// <summary>
    /// Makes the coroutine and all inner coroutines cancelable from the outside.
    /// </summary>
    /// <param name="coroutine">Coroutine which should become cancelable</param>
    /// <param name="gameObject1">GameObject A from which killing should be determined</param>
    /// <param name="gameObject2">GameObject B from which killing should be determined</param>
    /// <param name="gameObject3">GameObject C from which killing should be determined</param>
    /// <returns>Cancelable coroutine</returns>
    public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject1, GameObject gameObject2, GameObject gameObject3)
    {
        // Same rule with three objects. Checks run left to right and stop at the first failure,
        // before MoveNext.
        while (BraroNia.Services.Accounts.MEC.Timing.MainThread != Thread.CurrentThread
               || (gameObject1 && gameObject1.activeInHierarchy
               && gameObject2 && gameObject2.activeInHierarchy
               && gameObject3 && (gameObject3.activeInHierarchy)
               && coroutine.MoveNext()))
        {
            yield return coroutine.Current;
        }
    }
}
