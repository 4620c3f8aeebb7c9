// Stand-in for UniRx's Subject<T>, AsyncSubject<T> and Disposable.Empty, handing on to System.Reactive's.
using System;

namespace UniRx
{
    /// <summary>A hot observable that is also an observer: values go to the subscribers of that moment.</summary>
    public sealed class Subject<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        private readonly System.Reactive.Subjects.Subject<T> _inner = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => _inner.OnNext(value);

        public void OnError(Exception error) => _inner.OnError(error);

        public void OnCompleted() => _inner.OnCompleted();

        public IDisposable Subscribe(IObserver<T> observer) => _inner.Subscribe(observer);

        public void Dispose() => _inner.Dispose();
    }

    /// <summary>Keeps the last value and hands it on at completion, also to subscribers that come later.</summary>
    public sealed class AsyncSubject<T> : IObserver<T>, IObservable<T>
    {
        private readonly System.Reactive.Subjects.AsyncSubject<T> _inner = new System.Reactive.Subjects.AsyncSubject<T>();

        public void OnNext(T value) => _inner.OnNext(value);

        public void OnError(Exception error) => _inner.OnError(error);

        public void OnCompleted() => _inner.OnCompleted();

        public IDisposable Subscribe(IObserver<T> observer) => _inner.Subscribe(observer);
    }

    public static class Disposable
    {
        public static IDisposable Empty => System.Reactive.Disposables.Disposable.Empty;
    }
}
