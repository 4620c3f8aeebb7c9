using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Static hub that maps an enum value to a single delegate, so every listener on one event must
    /// share one exact Action signature.
    /// </summary>
    public static class EventSystem
    {
        //Message handling
        private static ConcurrentDictionary<UInt32, Delegate> mEventTable = new ConcurrentDictionary<UInt32, Delegate>();

        public class BroadcastException : Exception
        {
            public BroadcastException(string msg)
                : base(msg)
            {
            }
        }

        public class ListenerException : Exception
        {
            public ListenerException(string msg)
                : base(msg)
            {
            }
        }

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
            // OnListenerAdding must run first: it creates the null entry that the indexer read
            // below depends on, and it rejects a handler whose delegate type differs from the
            // stored one.
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnListenerAdding(key, handler);
            // Read, combine and write are separate steps, so two threads adding to one key at once
            // can lose a handler even though the dictionary is concurrent.
            mEventTable[key] = (Action) mEventTable[key] + handler;
        }

        //Single parameter
        public static void AddListener<T>(Enum eventType, Action<T> handler)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnListenerAdding(key, handler);
            mEventTable[key] = (Action<T>) mEventTable[key] + handler;
        }

        //Two parameters
        public static void AddListener<T, U>(Enum eventType, Action<T, U> handler)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnListenerAdding(key, handler);
            mEventTable[key] = (Action<T, U>) mEventTable[key] + handler;
        }

        //Three parameters
        public static void AddListener<T, U, V>(Enum eventType, Action<T, U, V> handler)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnListenerAdding(key, handler);
            mEventTable[key] = (Action<T, U, V>) mEventTable[key] + handler;
        }

        //Four parameters
        public static void AddListener<T, U, V, X>(Enum eventType, Action<T, U, V, X> handler)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnListenerAdding(key, handler);
            mEventTable[key] = (Action<T, U, V, X>) mEventTable[key] + handler;
        }

        //Five parameters
        public static void AddListener<T, U, V, X, Y>(Enum eventType, Action<T, U, V, X, Y> handler)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnListenerAdding(key, handler);
            mEventTable[key] = (Action<T, U, V, X, Y>) mEventTable[key] + handler;
        }

        //Six parameters
        public static void AddListener<T, U, V, X, Y, Z>(Enum eventType, Action<T, U, V, X, Y, Z> handler)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnListenerAdding(key, handler);
            mEventTable[key] = (Action<T, U, V, X, Y, Z>) mEventTable[key] + handler;
        }

        //No parameters
        public static void RemoveListener(Enum eventType, Action handler)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            // OnListenerRemoving throws if the key is unknown, its entry is null, or the handler
            // type differs, so a remove is only valid after a matching add.
            OnListenerRemoving(key, handler);
            mEventTable[key] = (Action) mEventTable[key] - handler;
            // Removing the last handler leaves null, and OnListenerRemoved then drops the key so a
            // later add starts from a fresh entry.
            OnListenerRemoved(key);
        }

        //Single parameter
        public static void RemoveListener<T>(Enum eventType, Action<T> handler)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnListenerRemoving(key, handler);
            mEventTable[key] = (Action<T>) mEventTable[key] - handler;
            OnListenerRemoved(key);
        }

        //Two parameters
        public static void RemoveListener<T, U>(Enum eventType, Action<T, U> handler)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnListenerRemoving(key, handler);
            mEventTable[key] = (Action<T, U>) mEventTable[key] - handler;
            OnListenerRemoved(key);
        }

        //Three parameters
        public static void RemoveListener<T, U, V>(Enum eventType, Action<T, U, V> handler)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnListenerRemoving(key, handler);
            mEventTable[key] = (Action<T, U, V>) mEventTable[key] - handler;
            OnListenerRemoved(key);
        }

        //Four parameters
        public static void RemoveListener<T, U, V, X>(Enum eventType, Action<T, U, V, X> handler)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnListenerRemoving(key, handler);
            mEventTable[key] = (Action<T, U, V, X>) mEventTable[key] - handler;
            OnListenerRemoved(key);
        }

        //Five parameters
        public static void RemoveListener<T, U, V, X, Y>(Enum eventType, Action<T, U, V, X, Y> handler)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnListenerRemoving(key, handler);
            mEventTable[key] = (Action<T, U, V, X, Y>) mEventTable[key] - handler;
            OnListenerRemoved(key);
        }

        //Six parameters
        public static void RemoveListener<T, U, V, X, Y, Z>(Enum eventType, Action<T, U, V, X, Y, Z> handler)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnListenerRemoving(key, handler);
            mEventTable[key] = (Action<T, U, V, X, Y, Z>) mEventTable[key] - handler;
            OnListenerRemoved(key);
        }

        //No parameters
        public static void Broadcast(Enum eventType, bool onMainThread = false)
        {
            // No entry for the key means no listeners, and the broadcast quietly does nothing.
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnBroadcasting(key);
            if (mEventTable.TryGetValue(key, out var d))
            {
                // A stored delegate of any other Action shape means the caller's argument types
                // differ from the listeners', which is reported as a BroadcastException.
                if (d is Action callback)
                {
                    if (onMainThread)
                    {
                        // Main-thread dispatch needs loom set beforehand; without it the call
                        // throws instead of falling back to a direct call.
                        if (loom != null)
                        {
                            // With loom the call returns before listeners run; without
                            // onMainThread they run on the caller's thread before Broadcast
                            // returns.
                            loom.RunOnMainThread(callback, 0);
                        }
                        else
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }
                    }
                    else
                    {
                        callback();
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(key);
                }
            }
        }

        //Single parameter
        public static void Broadcast<T>(Enum eventType, T arg1, bool onMainThread = false)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnBroadcasting(key);
            if (mEventTable.TryGetValue(key, out var d))
            {
                if (d is Action<T> callback)
                {
                    if (onMainThread)
                    {
                        if (loom != null)
                        {
                            // The lambda captures callback and arg1 as they are now, so handlers
                            // added or removed after this point do not change the queued call.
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
                    throw CreateBroadcastSignatureException(key);
                }
            }
        }

        //Two parameters
        public static void Broadcast<T, U>(Enum eventType, T arg1, U arg2, bool onMainThread = false)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnBroadcasting(key);
            if (mEventTable.TryGetValue(key, out var d))
            {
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
                    throw CreateBroadcastSignatureException(key);
                }
            }
        }

        //Three parameters
        public static void Broadcast<T, U, V>(Enum eventType, T arg1, U arg2, V arg3, bool onMainThread = false)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnBroadcasting(key);
            if (mEventTable.TryGetValue(key, out var d))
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
                    throw CreateBroadcastSignatureException(key);
                }
            }
        }

        //Four parameters
        public static void Broadcast<T, U, V, X>(Enum eventType, T arg1, U arg2, V arg3, X arg4, bool onMainThread = false)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnBroadcasting(key);
            if (mEventTable.TryGetValue(key, out var d))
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
                    throw CreateBroadcastSignatureException(key);
                }
            }
        }

        //Five parameters
        public static void Broadcast<T, U, V, X, Y>(Enum eventType, T arg1, U arg2, V arg3, X arg4, Y arg5, bool onMainThread = false)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnBroadcasting(key);
            if (mEventTable.TryGetValue(key, out var d))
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
                    throw CreateBroadcastSignatureException(key);
                }
            }
        }

        //Six parameters
        public static void Broadcast<T, U, V, X, Y, Z>(Enum eventType, T arg1, U arg2, V arg3, X arg4, Y arg5, Z arg6, bool onMainThread = false)
        {
            UInt32 key = (UInt32) eventType.GetHashCode();
            OnBroadcasting(key);
            if (mEventTable.TryGetValue(key, out var d))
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
                    throw CreateBroadcastSignatureException(key);
                }
            }
        }

        /// <summary>
        /// The message shows the numeric key, not the enum name, because only the hashed key
        /// reaches this point.
        /// </summary>
        private static BroadcastException CreateBroadcastSignatureException(UInt32 eventType)
        {
            return new BroadcastException(string.Format(
                "Broadcasting message \"{0}\" but listeners have a different signature than the broadcaster.", eventType));
        }

        private static void OnListenerAdding(UInt32 eventType, Delegate listenerBeingAdded)
        {
            if (!mEventTable.ContainsKey(eventType))
            {
                // Inserts a null placeholder so the indexer read and the later "+" always find an
                // entry; delegate "+" with a null left side yields just the new handler.
                mEventTable.TryAdd(eventType, null);
            }

            Delegate d = mEventTable[eventType];
            // The check uses the exact runtime delegate type, so Action<int> and Action<long>
            // count as different signatures.
            if (d != null && d.GetType() != listenerBeingAdded.GetType())
            {
                throw new ListenerException(string.Format(
                    "Attempting to add listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being added has type {2}",
                    eventType,
                    d.GetType().Name,
                    listenerBeingAdded.GetType().Name));
            }
        }

        private static void OnListenerRemoving(UInt32 eventType, Delegate listenerBeingRemoved)
        {
            if (mEventTable.ContainsKey(eventType))
            {
                Delegate d = mEventTable[eventType];

                if (d == null)
                {
                    throw new ListenerException(string.Format(
                        "Attempting to remove listener with for event type \"{0}\" but current listener is null.",
                        eventType));
                }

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
                throw new ListenerException(string.Format(
                    "Attempting to remove listener for type \"{0}\" but Messenger doesn't know about this event type.",
                    eventType));
            }
        }

        private static void OnListenerRemoved(UInt32 eventType)
        {
            // Entries whose delegate list became empty are removed, keeping "no key" as the only
            // meaning of "no listeners".
            if (mEventTable[eventType] == null)
            {
                mEventTable.TryRemove(eventType, out var _);
            }
        }

        /// <summary>
        /// Empty hook called before every broadcast.
        /// </summary>
        private static void OnBroadcasting(UInt32 eventType)
        {
        }
    }
}
