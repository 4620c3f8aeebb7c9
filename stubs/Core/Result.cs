// Stand-in for the Result types of BraroNia.Services.Core (the maker's core module):
// IResult<T,E>, Result<T,E> (not sealed: the SDK derives named results from it), Failure<T>,
// and the static Result.FromHttpRequest. Only the members the SDK calls.
using System;
using System.Threading.Tasks;

namespace BraroNia.Services.Core
{
    public interface IResult<T, E>
    {
        bool IsOk();

        /// <summary>The value of an Ok result; throws on an Err result.</summary>
        T Unwrap();

        /// <summary>The value of an Ok result; default on an Err result.</summary>
        T Data { get; }

        /// <summary>The error of an Err result; default on an Ok result.</summary>
        E Error { get; }

        /// <summary>Maps the Ok value and keeps an Err as it is.</summary>
        IResult<TR, E> Map<TR>(Func<T, TR> selector);
    }

    public class Result<T, E> : IResult<T, E>
    {
        private bool _ok;

        public T Data { get; protected set; }
        public E Error { get; protected set; }

        public bool IsOk() => _ok;

        public T Unwrap()
        {
            if (!_ok)
            {
                throw new InvalidOperationException($"Unwrap called on an Err result: {Error}");
            }

            return Data;
        }

        public IResult<TR, E> Map<TR>(Func<T, TR> selector)
        {
            return _ok ? Result<TR, E>.Ok(selector(Data)) : Result<TR, E>.Err(Error);
        }

        public static Result<T, E> Ok(T data) => new Result<T, E> { _ok = true, Data = data };

        public static Result<T, E> Err(E error) => new Result<T, E> { _ok = false, Error = error };

        public override string ToString() => _ok ? $"Ok({Data})" : $"Err({Error})";
    }

    /// <summary>An error kind with the exception that caused it, when there is one.</summary>
    public class Failure<T>
    {
        public T Error { get; set; }
        public Exception Exception { get; set; }

        public override string ToString() =>
            Exception == null ? $"{Error}" : $"{Error}: {Exception.GetType().Name}: {Exception.Message}";
    }

    public static class Result
    {
        /// <summary>
        /// Awaits an HTTP call: its value becomes Ok, an exception of type E becomes Err.
        /// Any other exception is rethrown.
        /// </summary>
        public static async Task<IResult<T, E>> FromHttpRequest<T, E>(Task<T> request) where E : Exception
        {
            try
            {
                return Result<T, E>.Ok(await request);
            }
            catch (E ex)
            {
                return Result<T, E>.Err(ex);
            }
        }
    }
}
