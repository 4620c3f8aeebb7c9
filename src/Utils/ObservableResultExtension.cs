/*
 * Adds Result-style combinators to observables of IResult, so asynchronous steps chain as success
 * flows into the next selector while an error passes through. AndThen and OrElse flatten with
 * SelectMany, so the selector's observable replaces the item. Map and MapErr transform each item
 * in place with Select.
 */
using System;
using BraroNia.Services.Core;
using UniRx;
using UnityEngine;

namespace BraroNia.Services.Accounts.Utils
{
    public static class ObservableResultExtension
    {
        public static IObservable<IResult<TR, TE>> AndThen<T, TE, TR>(
            this IObservable<IResult<T, TE>> source, Func<T, IObservable<IResult<TR, TE>>> selector)
        {
            // A null result throws inside SelectMany, which ends the stream with OnError rather
            // than producing an Err.
            return source.SelectMany(r =>
            {
                if (r == null)
                {
                    Debug.Log($"AndThen: source is null + {typeof(T)}");
                    throw new ArgumentException("AndThen: source is null");
                }

                if (!r.IsOk())
                {
                    // On Err the selector never runs; the error is rewrapped because the success
                    // type changes from T to TR.
                    return Observable.Return(Result<TR, TE>.Err(r.Error));
                }

                return selector(r.Unwrap());
            });
        }

        public static IObservable<IResult<TR, TE>> Map<T, TE, TR>(this IObservable<IResult<T, TE>> source,
            Func<T, TR> selector)
        {
            return source.Select(r => r.IsOk() ? Result<TR, TE>.Ok(selector(r.Unwrap())) : Result<TR, TE>.Err(r.Error));
        }

        public static IObservable<IResult<T, TR>> OrElse<T, TE, TR>(this IObservable<IResult<T, TE>> source,
            Func<TE, IObservable<IResult<T, TR>>> selector)
        {
            // An Ok is rewrapped under the new error type without calling selector; only errors
            // receive a recovery observable.
            return source.SelectMany(r => r.IsOk()
                ? Observable.Return(Result<T, TR>.Ok(r.Unwrap()))
                : selector(r.Error));
        }

        public static IObservable<IResult<T, TR>> MapErr<T, TE, TR>(this IObservable<IResult<T, TE>> source,
            Func<TE, TR> selector)
        {
            return source.Select(r =>
            {
                if (r == null)
                {
                    Debug.Log($"MapErr: source is null + {typeof(T)}");
                    throw new ArgumentException("MapErr: source is null");
                }

                // The success value is carried over unchanged; only an Err has its error converted
                // through selector.
                var result = r.IsOk() ? Result<T, TR>.Ok(r.Unwrap()) : Result<T, TR>.Err(selector(r.Error));
                Debug.Log($"MapErr: result is null? {result == null}");
                return result;
            });
        }
    }
}
