// Part of a plain stand-in for the Unity engine that lets the SDK's code run outside the engine.
// It is not the engine: it keeps only what the SDK's code calls, written from those callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// The scene and the frame loop. The loop runs on its own background thread, started on first
    /// use of the scene, about 60 frames a second. Each frame, holding Object.SceneLock, it sets the
    /// clocks, runs work posted to the main-thread SynchronizationContext, sends Start and Update,
    /// fires due Invoke calls, steps coroutines, and then steps those waiting for the frame's end.
    /// Everything here is called with Object.SceneLock held.
    /// </summary>
    internal static class PlayerLoop
    {
        const double FramePeriod = 1.0 / 60;
        const float MaximumDeltaTime = 1f / 3;

        static readonly Stopwatch Clock = Stopwatch.StartNew();
        static readonly object StartGate = new object();

        internal static readonly MainThreadContext Context = new MainThreadContext();

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> methods = new Dictionary<(Type, string, Type), MethodInfo>();

        static Thread thread;
        static double lastFrameRealtime;
        static int fillDepth;

        // Clocks, read by Time. The stamp grows at the start of each frame phase (update, end of
        // frame), so a wait begun in a phase never ends in that same phase.
        internal static double gameTime;
        internal static float deltaTime;
        internal static float unscaledDeltaTime;
        internal static int frameCount;
        static long stamp;

        internal static double Realtime => Clock.Elapsed.TotalSeconds;

        /// <summary>The stand-in's own classes, which copy their state themselves.</summary>
        static bool IsStandIn(Type t) => t.Namespace == "UnityEngine" || (t.Namespace ?? "").StartsWith("UnityEngine.");

        sealed class PendingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public double due;
            public long stamp;
        }

        // ---------------------------------------------------------------- frame loop

        internal static void EnsureRunning()
        {
            if (thread != null) return;
            lock (StartGate)
            {
                if (thread != null) return;
                lastFrameRealtime = Realtime;
                var t = new Thread(Run) { IsBackground = true, Name = "UnityEngine stand-in main thread" };
                t.Start();
                thread = t;
            }
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            double next = Realtime;
            while (true)
            {
                lock (Object.SceneLock)
                {
                    try
                    {
                        Frame();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                next += FramePeriod;
                double wait = next - Realtime;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                else next = Realtime;
            }
        }

        static void Frame()
        {
            double now = Realtime;
            unscaledDeltaTime = (float)(now - lastFrameRealtime);
            lastFrameRealtime = now;
            deltaTime = Math.Min(unscaledDeltaTime, MaximumDeltaTime);
            gameTime += deltaTime;
            frameCount++;
            stamp++;

            Context.RunPosted();

            var current = behaviours.ToArray();
            foreach (var mb in current)
            {
                if (mb.started || mb.destroyed || !mb.enabledValue || !mb.owner.ActiveInHierarchy) continue;
                mb.started = true;
                Send(mb, "Start");
            }
            foreach (var mb in current)
            {
                if (!mb.started || mb.destroyed || !mb.enabledValue || !mb.owner.ActiveInHierarchy) continue;
                Send(mb, "Update");
            }

            RunInvokes();
            RunCoroutines(false);
            stamp++;
            RunCoroutines(true);

            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.finished);
        }

        // ---------------------------------------------------------------- messages

        internal static MethodInfo FindMethod(Type type, string name, Type argType)
        {
            var key = (type, name, argType);
            if (methods.TryGetValue(key, out var found)) return found;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (argType == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType == argType)
                    {
                        found = m;
                        break;
                    }
                }
            }
            methods[key] = found;
            return found;
        }

        internal static void Send(MonoBehaviour mb, string message)
        {
            Call(mb, FindMethod(mb.GetType(), message, null), null);
        }

        /// <summary>Calls a message on the main-thread context; an exception is logged, not thrown.</summary>
        static void Call(MonoBehaviour mb, MethodInfo method, object[] args)
        {
            if (method == null) return;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try
            {
                var result = method.Invoke(mb, args);
                if (result is IEnumerator routine && mb.owner.ActiveInHierarchy) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        internal static void SendFocus(bool focus)
        {
            var args = new object[] { focus };
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.enabledValue || !mb.owner.ActiveInHierarchy) continue;
                Call(mb, FindMethod(mb.GetType(), "OnApplicationFocus", typeof(bool)), args);
            }
        }

        /// <summary>Awake on first activation, then OnEnable if enabled.</summary>
        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                behaviours.Add(mb);
                Send(mb, "Awake");
            }
            if (!mb.destroyed && mb.enabledValue && !mb.enableSent && mb.owner.ActiveInHierarchy)
            {
                mb.enableSent = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void ActivityChanged(GameObject go, bool nowActive)
        {
            if (nowActive) BecameActive(go);
            else BecameInactive(go);
        }

        static void BecameActive(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!go.ActiveInHierarchy) return;
                if (c is MonoBehaviour mb && !mb.destroyed) Wake(mb);
            }
            foreach (var child in go.rectTransform.children.ToArray())
            {
                if (!go.ActiveInHierarchy) return;
                if (!child.destroyed && child.parentValue == go.rectTransform && child.owner.activeSelfValue)
                    BecameActive(child.owner);
            }
        }

        static void BecameInactive(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                StopCoroutines(mb);
                if (mb.enableSent)
                {
                    mb.enableSent = false;
                    Send(mb, "OnDisable");
                }
            }
            foreach (var child in go.rectTransform.children.ToArray())
            {
                if (!child.destroyed && child.owner.activeSelfValue) BecameInactive(child.owner);
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.owner.ActiveInHierarchy) return;
            if (mb.enabledValue)
            {
                Wake(mb);
            }
            else if (mb.enableSent)
            {
                mb.enableSent = false;
                Send(mb, "OnDisable");
            }
        }

        // ---------------------------------------------------------------- components

        internal static bool CanAdd(Type t)
        {
            return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
                   && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour)
                   && !typeof(Transform).IsAssignableFrom(t);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (go.destroyed) return null;
            if (!CanAdd(type))
            {
                Debug.LogError($"AddComponent: '{type}' cannot be added to '{go.objectName}'.");
                return null;
            }
            foreach (RequireComponentAttribute req in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
            {
                foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && CanAdd(needed) && go.FindComponent(needed) == null) AddComponent(go, needed);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = go;
            go.components.Add(c);
            c.OnAdded();
            FillFields(c);
            if (c is MonoBehaviour mb && !mb.destroyed && go.ActiveInHierarchy) Wake(mb);
            return c;
        }

        /// <summary>
        /// Wires what a prefab would wire in the inspector: each null public field of a component
        /// type (or GameObject) gets a blank child named after the field, carrying that component,
        /// and each null UnityEvent field a new event.
        /// </summary>
        static void FillFields(Component c)
        {
            // Unity's AddComponent leaves null public fields null, but this stub fills them. It
            // counts its own nesting, and any nested call past three levels returns at once
            // without filling anything.
            if (fillDepth >= 3) return;
            fillDepth++;
            try
            {
                foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (f.IsInitOnly || IsStandIn(f.DeclaringType) || f.GetValue(c) != null) continue;
                    var ft = f.FieldType;
                    if (typeof(UnityEventBase).IsAssignableFrom(ft))
                    {
                        if (!ft.IsAbstract && !ft.ContainsGenericParameters) f.SetValue(c, Activator.CreateInstance(ft, true));
                    }
                    else if (ft == typeof(GameObject))
                    {
                        f.SetValue(c, c.transform.Find(f.Name).owner);
                    }
                    else if (CanAdd(ft) || typeof(Transform).IsAssignableFrom(ft))
                    {
                        f.SetValue(c, c.transform.Find(f.Name).owner.GetOrAdd(ft));
                    }
                }
            }
            finally
            {
                fillDepth--;
            }
        }

        /// <summary>Instantiate's copy of the public fields declared by the SDK's own components.</summary>
        internal static void CopyPublicFields(Component source, Component dest, Dictionary<Object, Object> map)
        {
            // Unity's Instantiate copies serialized fields, including private ones marked
            // SerializeField, and duplicates serializable classes, lists and arrays held in them.
            // This stub copies only public fields. A value that is neither an engine object nor an
            // array of them is assigned as is, so a list, a plain array or a class instance ends
            // up shared between the original and the copy.
            foreach (var f in source.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.IsInitOnly || IsStandIn(f.DeclaringType)) continue;
                var ft = f.FieldType;
                if (typeof(Delegate).IsAssignableFrom(ft)) continue; // not serialized by the engine
                var value = f.GetValue(source);
                if (value is UnityEventBase)
                {
                    // Listeners added at run time are not copied; the copy gets an empty event.
                    value = Activator.CreateInstance(value.GetType(), true);
                }
                else if (value is Object o)
                {
                    value = Component.Remap(o, map);
                }
                else if (value is Array array && typeof(Object).IsAssignableFrom(ft.GetElementType()))
                {
                    var copy = Array.CreateInstance(ft.GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(Component.Remap((Object)array.GetValue(i), map), i);
                    value = copy;
                }
                f.SetValue(dest, value);
            }
        }

        internal static void CollectComponents(GameObject go, Type type, bool includeInactive, List<Component> found, bool firstOnly)
        {
            if (go.destroyed || (!includeInactive && !go.activeSelfValue)) return;
            foreach (var c in go.components)
            {
                if (c.destroyed || !type.IsInstanceOfType(c)) continue;
                found.Add(c);
                if (firstOnly) return;
            }
            foreach (var child in go.rectTransform.children)
            {
                CollectComponents(child.owner, type, includeInactive, found, firstOnly);
                if (firstOnly && found.Count > 0) return;
            }
        }

        // ---------------------------------------------------------------- hierarchy

        static void EnterScene(GameObject go)
        {
            go.inScene = true;
            foreach (var child in go.rectTransform.children) EnterScene(child.owner);
            EnsureRunning();
        }

        internal static void PlaceAsRoot(GameObject go)
        {
            EnterScene(go);
            roots.Add(go);
            if (go.ActiveInHierarchy) BecameActive(go);
        }

        internal static Transform CreateChild(Transform parent, string name)
        {
            var go = new GameObject(name, false);
            Reparent(go.rectTransform, parent);
            return go.rectTransform;
        }

        internal static int RootIndex(GameObject go) => roots.IndexOf(go);

        internal static void Reparent(Transform t, Transform newParent)
        {
            var go = t.owner;
            if (go.destroyed) return;
            if (!ReferenceEquals(newParent, null) && newParent.destroyed) newParent = null;
            for (var p = newParent; p != null; p = p.parentValue)
            {
                if (ReferenceEquals(p, t))
                {
                    Debug.LogError($"SetParent: '{go.objectName}' cannot be placed under itself or its own child.");
                    return;
                }
            }
            bool was = go.ActiveInHierarchy;
            if (t.parentValue != null) t.parentValue.children.Remove(t);
            else roots.Remove(go);
            t.parentValue = newParent;
            if (newParent != null)
            {
                newParent.children.Add(t);
                if (newParent.owner.inScene && !go.inScene) EnterScene(go);
            }
            else
            {
                if (!go.inScene) EnterScene(go);
                roots.Add(go);
            }
            bool now = go.ActiveInHierarchy;
            if (was != now) ActivityChanged(go, now);
        }

        static void SceneObjects(GameObject go, List<GameObject> into)
        {
            if (go.destroyed) return;
            into.Add(go);
            foreach (var child in go.rectTransform.children) SceneObjects(child.owner, into);
        }

        static List<GameObject> AllSceneObjects()
        {
            var all = new List<GameObject>();
            foreach (var root in roots) SceneObjects(root, all);
            return all;
        }

        internal static GameObject FindGameObject(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            foreach (var start in AllSceneObjects())
            {
                if (start.objectName != parts[0] || !start.ActiveInHierarchy) continue;
                if (rooted && start.rectTransform.parentValue != null) continue;
                var current = start;
                for (int i = 1; i < parts.Length && current != null; i++)
                {
                    GameObject next = null;
                    foreach (var child in current.rectTransform.children)
                    {
                        if (child.owner.objectName == parts[i] && child.owner.ActiveInHierarchy)
                        {
                            next = child.owner;
                            break;
                        }
                    }
                    current = next;
                }
                if (current != null) return current;
            }
            return null;
        }

        internal static Object FindObjectOfType(Type type)
        {
            foreach (var go in AllSceneObjects())
            {
                if (!go.ActiveInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (var c in go.components)
                {
                    if (!c.destroyed && type.IsInstanceOfType(c)) return c;
                }
            }
            return null;
        }

        // ---------------------------------------------------------------- instantiate, destroy

        internal static Object Instantiate(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? (original as Component)?.owner;
            if (ReferenceEquals(source, null)) return original.ShallowCopy();

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = CloneTree(source, map);
            copy.objectName = source.objectName + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component from) ((Component)pair.Value).CopyFrom(from, map);
            }
            if (!ReferenceEquals(parent, null) && !parent.destroyed) Reparent(copy.rectTransform, parent);
            else PlaceAsRoot(copy);
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.objectName, false);
            copy.activeSelfValue = source.activeSelfValue;
            map[source] = copy;
            map[source.rectTransform] = copy.rectTransform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.owner = copy;
                copy.components.Add(n);
                map[c] = n;
            }
            foreach (var child in source.rectTransform.children)
            {
                if (child.destroyed) continue;
                var childCopy = CloneTree(child.owner, map);
                childCopy.rectTransform.parentValue = copy.rectTransform;
                copy.rectTransform.children.Add(childCopy.rectTransform);
            }
            return copy;
        }

        /// <summary>
        /// Unity's Destroy puts off the actual destruction until after the current Update loop.
        /// Here OnDisable, OnDestroy and removal from the hierarchy all happen before this call
        /// returns.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    if (go.ActiveInHierarchy) BecameInactive(go);
                    DestroyTree(go);
                    var t = go.rectTransform;
                    if (t.parentValue != null) t.parentValue.children.Remove(t);
                    else roots.Remove(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb && mb.enableSent)
                    {
                        mb.enableSent = false;
                        Send(mb, "OnDisable");
                    }
                    DestroyComponent(c);
                    c.owner?.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) DestroyComponent(c);
            foreach (var child in go.rectTransform.children.ToArray()) DestroyTree(child.owner);
            go.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                CancelInvoke(mb, null);
                if (mb.awoken) Send(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            // Unity refuses to start a coroutine on an inactive GameObject and logs an error. No
            // such check is made here: the first step runs at once, and only RunCoroutines later
            // ends the coroutine if its object is inactive.
            EnsureRunning();
            var co = new Coroutine(mb, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) => co.finished = true;

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in coroutines)
            {
                if (ReferenceEquals(co.owner, mb)) co.finished = true;
            }
        }

        /// <summary>Moves the coroutine on to its next yield, entering nested IEnumerators.</summary>
        static void Step(Coroutine co)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try
            {
                while (!co.finished)
                {
                    var top = co.stack.Peek();
                    bool more;
                    try
                    {
                        more = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        co.finished = true;
                        return;
                    }
                    if (co.finished) return;
                    if (!more)
                    {
                        co.stack.Pop();
                        if (co.stack.Count == 0) co.finished = true;
                        continue;
                    }
                    var yielded = top.Current;
                    if (yielded is IEnumerator nested)
                    {
                        co.stack.Push(nested);
                        continue;
                    }
                    co.yieldStamp = stamp;
                    co.atEndOfFrame = yielded is WaitForEndOfFrame;
                    co.untilTime = yielded is WaitForSeconds w ? gameTime + w.seconds : -1;
                    co.untilRealtime = yielded is WaitForSecondsRealtime r ? Realtime + r.waitTime : -1;
                    co.waitFor = yielded as Coroutine;
                    return;
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.finished) continue;
                if (co.owner.destroyed || !co.owner.owner.ActiveInHierarchy)
                {
                    co.finished = true;
                    continue;
                }
                if (co.atEndOfFrame != endOfFrame || co.yieldStamp >= stamp) continue;
                if (co.untilTime >= 0 && gameTime < co.untilTime) continue;
                if (co.untilRealtime >= 0 && Realtime < co.untilRealtime) continue;
                if (co.waitFor != null && !co.waitFor.finished) continue;
                Step(co);
            }
        }

        // ---------------------------------------------------------------- Invoke

        internal static void Invoke(MonoBehaviour mb, string method, float time)
        {
            EnsureRunning();
            invokes.Add(new PendingInvoke { target = mb, method = method, due = gameTime + time, stamp = stamp });
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            return invokes.Exists(i => ReferenceEquals(i.target, mb) && i.method == method);
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            invokes.RemoveAll(i => ReferenceEquals(i.target, mb) && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (var pending in invokes.ToArray())
            {
                if (!invokes.Contains(pending)) continue; // cancelled by an earlier call this frame
                if (pending.target.destroyed)
                {
                    invokes.Remove(pending);
                    continue;
                }
                if (pending.stamp >= stamp || gameTime < pending.due) continue;
                invokes.Remove(pending);
                var method = FindMethod(pending.target.GetType(), pending.method, null);
                if (method == null)
                    Debug.LogError($"Trying to Invoke method: {pending.target.GetType().Name}.{pending.method} couldn't be called.");
                else
                    Call(pending.target, method, null);
            }
        }
    }

    /// <summary>
    /// The engine's main-thread SynchronizationContext: work posted to it (await continuations of
    /// code started from messages, coroutines or UI events) runs on the frame loop under the scene
    /// lock. An exception there (for example from an async void handler) is logged.
    /// </summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> posted = new Queue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (posted) posted.Enqueue((d, state));
            PlayerLoop.EnsureRunning();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // Unity's main-thread context, when called from another thread, queues the callback
            // for the main thread and waits for it. Here the callback runs at once on the calling
            // thread, under the scene lock.
            lock (Object.SceneLock) d(state);
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void RunPosted()
        {
            int count;
            lock (posted) count = posted.Count;
            for (int i = 0; i < count; i++)
            {
                (SendOrPostCallback d, object state) item;
                lock (posted) item = posted.Dequeue();
                try
                {
                    item.d(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Runs user code (UI events) on this context, as the engine's main thread would.</summary>
        internal static void RunOn(Action action)
        {
            var previous = Current;
            SetSynchronizationContext(PlayerLoop.Context);
            try
            {
                action();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }
}
