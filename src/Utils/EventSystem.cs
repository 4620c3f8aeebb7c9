/*
 * Keeps one process-wide table that maps enum values to a single combined delegate each, so code
 * can subscribe, unsubscribe and fire events without referencing the other side. AddListener first
 * checks the stored delegate type through OnListenerAdding and then combines the handler.
 * RemoveListener checks through OnListenerRemoving, subtracts the handler and drops an emptied
 * entry through OnListenerRemoved. Broadcast looks the value up and invokes it. All listeners for
 * one enum value must share a delegate type with zero to six arguments, and running them on the
 * main thread needs the static loom to be set first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Enum keys compare by both enum type and value, so two different enums that share a number
    /// are separate events.
    /// </summary>
    public static class EventSystem
    {
        //Message handling
        private static ConcurrentDictionary<Enum, Delegate> mEventTable = new ConcurrentDictionary<Enum, Delegate>();

        /// <summary>
        /// Thrown by Broadcast when the registered delegate is not the Action type given by the
        /// broadcast's type arguments.
        /// </summary>
        public class BroadcastException : Exception
        {
            public BroadcastException(string msg)
                : base(msg)
            {
            }
        }

        /// <summary>
        /// Thrown when an added or removed listener's delegate type differs from the registered
        /// one, or when removing from an unknown or null event.
        /// </summary>
        public class ListenerException : Exception
        {
            public ListenerException(string msg)
                : base(msg)
            {
            }
        }

        /// <summary>
        /// Thrown by Broadcast when onMainThread is true but loom has not been set.
        /// </summary>
        public class LoomException : Exception
        {
            public LoomException(string msg)
                : base(msg)
            {
            }
        }

        //Call Loom to UnityThread.
        public static ILoom loom;

        //No parameters
        public static void AddListener(Enum eventType, Action handler)
        {
            // OnListenerAdding must run first: it rejects a handler whose delegate type differs
            // from the stored one.
            OnListenerAdding(eventType, handler);
            // AddOrUpdate reads, combines and writes as one step, so two threads adding to one key
            // at once keep both handlers.
            mEventTable.AddOrUpdate(eventType, handler, (k, d) => (Action) d + handler);
        }

        //Single parameter
        public static void AddListener<T>(Enum eventType, Action<T> handler)
        {
            OnListenerAdding(eventType, handler);
            // A stored null placeholder casts to null, and null + handler is just handler. Adding
            // the same handler twice stores it twice, so it then runs twice per broadcast.
            mEventTable.AddOrUpdate(eventType, handler, (k, d) => (Action<T>) d + handler);
        }

        //Two parameters
        public static void AddListener<T, U>(Enum eventType, Action<T, U> handler)
        {
            OnListenerAdding(eventType, handler);
            // Type arguments must match exactly: an Action<int, string> cannot join listeners
            // stored as Action<string, int>, because OnListenerAdding throws ListenerException
            // first.
            mEventTable.AddOrUpdate(eventType, handler, (k, d) => (Action<T, U>) d + handler);
        }

        //Three parameters
        public static void AddListener<T, U, V>(Enum eventType, Action<T, U, V> handler)
        {
            OnListenerAdding(eventType, handler);
            mEventTable.AddOrUpdate(eventType, handler, (k, d) => (Action<T, U, V>) d + handler);
        }

        //Four parameters
        public static void AddListener<T, U, V, X>(Enum eventType, Action<T, U, V, X> handler)
        {
            OnListenerAdding(eventType, handler);
            mEventTable.AddOrUpdate(eventType, handler, (k, d) => (Action<T, U, V, X>) d + handler);
        }

        //Five parameters
        public static void AddListener<T, U, V, X, Y>(Enum eventType, Action<T, U, V, X, Y> handler)
        {
            OnListenerAdding(eventType, handler);
            mEventTable.AddOrUpdate(eventType, handler, (k, d) => (Action<T, U, V, X, Y>) d + handler);
        }

        //Six parameters
        public static void AddListener<T, U, V, X, Y, Z>(Enum eventType, Action<T, U, V, X, Y, Z> handler)
        {
            OnListenerAdding(eventType, handler);
            mEventTable.AddOrUpdate(eventType, handler, (k, d) => (Action<T, U, V, X, Y, Z>) d + handler);
        }

        //No parameters
        public static void RemoveListener(Enum eventType, Action handler)
        {
            // Throws ListenerException if the event is unknown, holds null or holds another
            // delegate type. A handler of the right type that was never added is not detected;
            // subtracting it leaves the list unchanged.
            OnListenerRemoving(eventType, handler);
            // Delegate subtraction removes the last occurrence of the handler; for example, A + B
            // + A minus A leaves A + B.
            mEventTable.AddOrUpdate(eventType, (Delegate) null, (k, d) => (Action) d - handler);
            // Runs after the subtraction, so an event whose last listener was removed disappears,
            // and a later RemoveListener for it throws ListenerException as unknown.
            OnListenerRemoved(eventType);
        }

        //Single parameter
        public static void RemoveListener<T>(Enum eventType, Action<T> handler)
        {
            OnListenerRemoving(eventType, handler);
            mEventTable.AddOrUpdate(eventType, (Delegate) null, (k, d) => (Action<T>) d - handler);
            OnListenerRemoved(eventType);
        }

        //Two parameters
        public static void RemoveListener<T, U>(Enum eventType, Action<T, U> handler)
        {
            OnListenerRemoving(eventType, handler);
            mEventTable.AddOrUpdate(eventType, (Delegate) null, (k, d) => (Action<T, U>) d - handler);
            OnListenerRemoved(eventType);
        }

        //Three parameters
        public static void RemoveListener<T, U, V>(Enum eventType, Action<T, U, V> handler)
        {
            OnListenerRemoving(eventType, handler);
            mEventTable.AddOrUpdate(eventType, (Delegate) null, (k, d) => (Action<T, U, V>) d - handler);
            OnListenerRemoved(eventType);
        }

        //Four parameters
        public static void RemoveListener<T, U, V, X>(Enum eventType, Action<T, U, V, X> handler)
        {
            OnListenerRemoving(eventType, handler);
            mEventTable.AddOrUpdate(eventType, (Delegate) null, (k, d) => (Action<T, U, V, X>) d - handler);
            OnListenerRemoved(eventType);
        }

        //Five parameters
        public static void RemoveListener<T, U, V, X, Y>(Enum eventType, Action<T, U, V, X, Y> handler)
        {
            OnListenerRemoving(eventType, handler);
            mEventTable.AddOrUpdate(eventType, (Delegate) null, (k, d) => (Action<T, U, V, X, Y>) d - handler);
            OnListenerRemoved(eventType);
        }

        //Six parameters
        public static void RemoveListener<T, U, V, X, Y, Z>(Enum eventType, Action<T, U, V, X, Y, Z> handler)
        {
            OnListenerRemoving(eventType, handler);
            mEventTable.AddOrUpdate(eventType, (Delegate) null, (k, d) => (Action<T, U, V, X, Y, Z>) d - handler);
            OnListenerRemoved(eventType);
        }

        //No parameters
        public static void Broadcast(Enum eventType, bool onMainThread = false)
        {
            // Every Broadcast overload calls this before the lookup; its body is empty.
            OnBroadcasting(eventType);
            // An event with no listeners returns silently, without needing loom and without any
            // exception.
            if (mEventTable.TryGetValue(eventType, out var d))
            {
                // The stored delegate must be a parameterless Action; a null value also fails this
                // test and is reported as a signature mismatch.
                if (d is Action callback)
                {
                    if (onMainThread)
                    {
                        if (loom != null)
                        {
                            // Delegates are immutable, so the combination captured here is what
                            // runs later, even if listeners are added or removed before the main
                            // thread gets to it.
                            loom.RunOnMainThread(callback, 0);
                        }
                        else
                        {
                            // This is checked only when dispatching; with onMainThread false, loom
                            // is never read.
                            throw new LoomException("Loom is null,please set loom .");
                        }
                    }
                    else
                    {
                        // Runs each handler on this thread in the order it was added; if one
                        // throws, the remaining handlers are skipped and the exception reaches the
                        // caller.
                        callback();
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(eventType);
                }
            }
        }

        //Single parameter
        public static void Broadcast<T>(Enum eventType, T arg1, bool onMainThread = false)
        {
            OnBroadcasting(eventType);
            if (mEventTable.TryGetValue(eventType, out var d))
            {
                // The is test follows Action's contravariance, so broadcasting a string reaches
                // listeners stored as Action<object>. Value types get no such conversion:
                // Broadcast(evt, 5) infers T as int and throws BroadcastException against
                // Action<long> listeners.
                if (d is Action<T> callback)
                {
                    if (onMainThread)
                    {
                        if (loom != null)
                        {
                            // The lambda captures callback and the argument value passed in. A
                            // reference-type argument is shared, so changes made to that object
                            // before the main thread runs are seen by listeners.
                            loom.RunOnMainThread(() => { callback(arg1); }, 0);
                        }
                        else
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }
                    }
                    else
                    {
                        callback(arg1);
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(eventType);
                }
            }
        }

        //Two parameters
        public static void Broadcast<T, U>(Enum eventType, T arg1, U arg2, bool onMainThread = false)
        {
            OnBroadcasting(eventType);
            if (mEventTable.TryGetValue(eventType, out var d))
            {
                // Type arguments are inferred from the argument expressions unless given
                // explicitly, so passing a null literal needs the types named, as in
                // Broadcast<string, int>(evt, null, 1).
                if (d is Action<T, U> callback)
                {
                    if (onMainThread)
                    {
                        if (loom != null)
                        {
                            loom.RunOnMainThread(() => { callback(arg1, arg2); }, 0);
                        }
                        else
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }
                    }
                    else
                    {
                        callback(arg1, arg2);
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(eventType);
                }
            }
        }

        //Three parameters
        public static void Broadcast<T, U, V>(Enum eventType, T arg1, U arg2, V arg3, bool onMainThread = false)
        {
            OnBroadcasting(eventType);
            if (mEventTable.TryGetValue(eventType, out var d))
            {
                if (d is Action<T, U, V> callback)
                {
                    if (onMainThread)
                    {
                        if (loom != null)
                        {
                            loom.RunOnMainThread(() => { callback(arg1, arg2, arg3); }, 0);
                        }
                        else
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }
                    }
                    else
                    {
                        callback(arg1, arg2, arg3);
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(eventType);
                }
            }
        }

        //Four parameters
        public static void Broadcast<T, U, V, X>(Enum eventType, T arg1, U arg2, V arg3, X arg4, bool onMainThread = false)
        {
            OnBroadcasting(eventType);
            if (mEventTable.TryGetValue(eventType, out var d))
            {
                if (d is Action<T, U, V, X> callback)
                {
                    if (onMainThread)
                    {
                        if (loom != null)
                        {
                            loom.RunOnMainThread(() => { callback(arg1, arg2, arg3, arg4); }, 0);
                        }
                        else
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }
                    }
                    else
                    {
                        callback(arg1, arg2, arg3, arg4);
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(eventType);
                }
            }
        }

        //Five parameters
        public static void Broadcast<T, U, V, X, Y>(Enum eventType, T arg1, U arg2, V arg3, X arg4, Y arg5, bool onMainThread = false)
        {
            OnBroadcasting(eventType);
            if (mEventTable.TryGetValue(eventType, out var d))
            {
                if (d is Action<T, U, V, X, Y> callback)
                {
                    if (onMainThread)
                    {
                        if (loom != null)
                        {
                            loom.RunOnMainThread(() => { callback(arg1, arg2, arg3, arg4, arg5); }, 0);
                        }
                        else
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }
                    }
                    else
                    {
                        callback(arg1, arg2, arg3, arg4, arg5);
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(eventType);
                }
            }
        }

        //Six parameters
        public static void Broadcast<T, U, V, X, Y, Z>(Enum eventType, T arg1, U arg2, V arg3, X arg4, Y arg5, Z arg6, bool onMainThread = false)
        {
            OnBroadcasting(eventType);
            if (mEventTable.TryGetValue(eventType, out var d))
            {
                if (d is Action<T, U, V, X, Y, Z> callback)
                {
                    if (onMainThread)
                    {
                        if (loom != null)
                        {
                            loom.RunOnMainThread(() => { callback(arg1, arg2, arg3, arg4, arg5, arg6); }, 0);
                        }
                        else
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }
                    }
                    else
                    {
                        callback(arg1, arg2, arg3, arg4, arg5, arg6);
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(eventType);
                }
            }
        }

        /// <summary>
        /// The key is the enum value itself (its type and number), so the message shows its name.
        /// </summary>
        private static BroadcastException CreateBroadcastSignatureException(Enum eventType)
        {
            return new BroadcastException(string.Format(
                "Broadcasting message \"{0}\" but listeners have a different signature than the broadcaster.", eventType));
        }

        private static void OnListenerAdding(Enum eventType, Delegate listenerBeingAdded)
        {
            if (!mEventTable.ContainsKey(eventType))
            {
                // Inserts a null placeholder for a new event; delegate "+" with a null left side
                // yields just the new handler.
                mEventTable.TryAdd(eventType, null);
            }

            // A null value means the event has no listeners yet, so any delegate type is accepted.
            mEventTable.TryGetValue(eventType, out Delegate d);
            // GetType compares exact runtime types, such as Action<int> against Action<string>.
            // The message uses Type.Name, which prints both as Action`1, so it shows the arity but
            // not the argument types.
            if (d != null && d.GetType() != listenerBeingAdded.GetType())
            {
                throw new ListenerException(string.Format(
                    "Attempting to add listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being added has type {2}",
                    eventType,
                    d.GetType().Name,
                    listenerBeingAdded.GetType().Name));
            }
        }

        private static void OnListenerRemoving(Enum eventType, Delegate listenerBeingRemoved)
        {
            if (mEventTable.ContainsKey(eventType))
            {
                Delegate d = mEventTable[eventType];

                // A null value means no listeners are stored, so the removal is rejected rather
                // than ignored.
                if (d == null)
                {
                    throw new ListenerException(string.Format(
                        "Attempting to remove listener with for event type \"{0}\" but current listener is null.",
                        eventType));
                }

                // As in OnListenerAdding, the comparison is exact, so removing with a different
                // but compatible delegate type also throws.
                if (d.GetType() != listenerBeingRemoved.GetType())
                {
                    throw new ListenerException(string.Format(
                            "Attempting to remove listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being removed has type {2}",
                            eventType, d.GetType().Name,
                            listenerBeingRemoved.GetType().Name)
                    );
                }
            }
            else
            {
                // Unknown events include those whose last listener was removed, because
                // OnListenerRemoved deleted their key.
                throw new ListenerException(string.Format(
                    "Attempting to remove listener for type \"{0}\" but Messenger doesn't know about this event type.",
                    eventType));
            }
        }

        private static void OnListenerRemoved(Enum eventType)
        {
            // Entries whose delegate list became empty are removed, keeping "no key" as the only
            // meaning of "no listeners". Only a still-null entry goes, so a handler added meanwhile
            // by another thread stays.
            ((ICollection<KeyValuePair<Enum, Delegate>>) mEventTable).Remove(new KeyValuePair<Enum, Delegate>(eventType, null));
        }

        /// <summary>
        /// Empty hook called at the start of each Broadcast; it has no effect.
        /// </summary>
        private static void OnBroadcasting(Enum eventType)
        {
        }
    }
}
