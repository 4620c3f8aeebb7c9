// Stand-in for UniRx's Observable operators. Each hands on to System.Reactive, except
// ObserveOnMainThread (values pass on as they come) and OnErrorRetry (UniRx's own retry).
// Only the operators the SDK calls. Subscribe comes from System.ObservableExtensions.
using System;
using System.Threading.Tasks;
using System.Reactive.Threading.Tasks;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<T> Return<T>(T value) => Rx.Return(value);

        public static IObservable<T> Empty<T>() => Rx.Empty<T>();

        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Rx.Create(subscribe);

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector) =>
            Rx.Select(source, selector);

        public static IObservable<TResult> SelectMany<T, TResult>(this IObservable<T> source,
            Func<T, IObservable<TResult>> selector) => Rx.SelectMany(source, selector);

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) =>
            Rx.Where(source, predicate);

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);

        /// <summary>On an error of type TException, goes on with the handler's observable.</summary>
        public static IObservable<T> Catch<T, TException>(this IObservable<T> source,
            Func<TException, IObservable<T>> errorHandler) where TException : Exception =>
            Rx.Catch(source, errorHandler);

        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction) =>
            Rx.Finally(source, finallyAction);

        /// <summary>Ends with TimeoutException when the next value does not come within dueTime.</summary>
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) =>
            Rx.Timeout(source, dueTime);

        public static IObservable<TResult> CombineLatest<TLeft, TRight, TResult>(this IObservable<TLeft> left,
            IObservable<TRight> right, Func<TLeft, TRight, TResult> selector) =>
            Rx.CombineLatest(left, right, selector);

        public static IObservable<T> ToObservable<T>(this Task<T> task) => TaskObservableExtensions.ToObservable(task);

        /// <summary>A task for the last value; it fails when the sequence fails or is empty.</summary>
        public static Task<T> ToTask<T>(this IObservable<T> source) => TaskObservableExtensions.ToTask(source);

        /// <summary>Lets "await source" (and "await source.GetAwaiter()") wait for the last value.</summary>
        public static System.Reactive.Subjects.AsyncSubject<T> GetAwaiter<T>(this IObservable<T> source) =>
            Rx.GetAwaiter(source);

        /// <summary>No main-thread queue here: values pass on as they come.</summary>
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => source;

        /// <summary>
        /// On an error of type TException, calls onError and subscribes to the source again after
        /// delay, up to retryCount times; then the error passes on. Other errors pass on at once.
        /// </summary>
        public static IObservable<T> OnErrorRetry<T, TException>(this IObservable<T> source,
            Action<TException> onError, int retryCount, TimeSpan delay) where TException : Exception
        {
            if (delay < TimeSpan.Zero)
            {
                delay = TimeSpan.Zero;
            }

            return Rx.Defer(() =>
            {
                var retries = 0;
                IObservable<T> attempt = null;
                attempt = Rx.Catch<T, TException>(source, ex =>
                {
                    onError?.Invoke(ex);
                    if (retries >= retryCount)
                    {
                        return Rx.Throw<T>(ex);
                    }

                    retries++;
                    return Rx.DelaySubscription(Rx.Defer(() => attempt), delay);
                });
                return attempt;
            });
        }
    }
}
