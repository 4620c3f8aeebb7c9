// Part of a plain stand-in for the Unity engine that lets the SDK's code run outside the engine.
// It is not the engine: it keeps only what the SDK's code calls, written from those callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Listeners added at run time. Invoke calls them in order, holding the scene lock and on the
    /// main-thread context (so an async handler continues on the frame loop, as in the engine);
    /// an exception from a listener reaches the caller.
    /// </summary>
    public abstract class UnityEventBase
    {
        readonly List<Delegate> listeners = new List<Delegate>();

        internal void Add(Delegate call)
        {
            if (call == null) throw new ArgumentNullException(nameof(call));
            lock (Object.SceneLock) listeners.Add(call);
        }

        internal void Remove(Delegate call)
        {
            lock (Object.SceneLock) listeners.RemoveAll(d => d.Equals(call));
        }

        public void RemoveAllListeners()
        {
            lock (Object.SceneLock) listeners.Clear();
        }

        internal void Raise(Action<Delegate> call)
        {
            lock (Object.SceneLock)
            {
                var snapshot = listeners.ToArray();
                MainThreadContext.RunOn(() =>
                {
                    foreach (var d in snapshot) call(d);
                });
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke() => Raise(d => ((UnityAction)d)());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0) => Raise(d => ((UnityAction<T0>)d)(arg0));
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    /// <summary>Event data; the SDK's handlers do not read it, so it carries nothing.</summary>
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }
}
