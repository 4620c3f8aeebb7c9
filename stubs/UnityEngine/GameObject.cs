// Part of a plain stand-in for the Unity engine that lets the SDK's code run outside the engine.
// It is not the engine: it keeps only what the SDK's code calls, written from those callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An object of the scene (or of an asset, such as a Resources placeholder, which is not in the
    /// scene until it is instantiated). Its transform is always a RectTransform.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly RectTransform rectTransform;
        internal bool activeSelfValue = true;
        internal bool inScene;

        public GameObject() : this("New Game Object")
        {
        }

        /// <summary>A new, active root object of the scene.</summary>
        public GameObject(string name) : this(name, false)
        {
            lock (SceneLock)
            {
                PlayerLoop.PlaceAsRoot(this);
            }
        }

        /// <summary>An object outside the scene; it joins the scene when placed under a scene object.</summary>
        internal GameObject(string name, bool unused)
        {
            objectName = name ?? string.Empty;
            rectTransform = new RectTransform();
            rectTransform.owner = this;
            components.Add(rectTransform);
        }

        public Transform transform => rectTransform;

        public GameObject gameObject => this;

        public bool activeSelf
        {
            get { lock (SceneLock) return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get { lock (SceneLock) return ActiveInHierarchy; }
        }

        internal bool ActiveInHierarchy
        {
            get
            {
                if (!inScene || destroyed) return false;
                for (Transform t = rectTransform; t != null; t = t.parentValue)
                {
                    if (!t.owner.activeSelfValue) return false;
                }
                return true;
            }
        }

        /// <summary>OnEnable/OnDisable (and a first Awake) follow the change of activeInHierarchy.</summary>
        public void SetActive(bool value)
        {
            lock (SceneLock)
            {
                ThrowIfDestroyed();
                if (activeSelfValue == value) return;
                bool was = ActiveInHierarchy;
                activeSelfValue = value;
                bool now = ActiveInHierarchy;
                if (was != now) PlayerLoop.ActivityChanged(this, now);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            lock (SceneLock)
            {
                ThrowIfDestroyed();
                return PlayerLoop.AddComponent(this, componentType);
            }
        }

        /// <summary>The component of that type; a missing one is added, as a prefab would have it.</summary>
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            lock (SceneLock)
            {
                ThrowIfDestroyed();
                return GetOrAdd(type);
            }
        }

        internal Component FindComponent(Type type)
        {
            foreach (var c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        internal Component GetOrAdd(Type type)
        {
            var found = FindComponent(type);
            if (found != null || destroyed || !PlayerLoop.CanAdd(type)) return found;
            return PlayerLoop.AddComponent(this, type);
        }

        /// <summary>
        /// An active object of the scene by name, or by path ("Parent/Child", "/Root/Child").
        /// Like the engine, it finds active objects only and never creates one.
        /// </summary>
        public static GameObject Find(string name)
        {
            lock (SceneLock)
            {
                return PlayerLoop.FindGameObject(name);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner?.rectTransform;

        internal override string GetName() => owner != null ? owner.objectName : objectName;

        internal override void SetName(string value)
        {
            if (owner != null) owner.SetName(value);
            else base.SetName(value);
        }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public Component GetComponent(Type type) => owner.GetComponent(type);

        /// <summary>
        /// The first T on this object or an active child, depth first. When there is none, a child
        /// named after the type (for example "Text", as prefabs name a button's label) is looked up
        /// or created and given the component.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            lock (SceneLock)
            {
                var found = new List<Component>();
                PlayerLoop.CollectComponents(owner, typeof(T), false, found, true);
                if (found.Count > 0) return (T)(object)found[0];
                if (!PlayerLoop.CanAdd(typeof(T))) return default;
                var child = transform.Find(typeof(T).Name);
                return (T)(object)child.owner.GetOrAdd(typeof(T));
            }
        }

        /// <summary>The existing T components on this object and its children, depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            lock (SceneLock)
            {
                var found = new List<Component>();
                PlayerLoop.CollectComponents(owner, typeof(T), includeInactive, found, false);
                var result = new T[found.Count];
                for (int i = 0; i < found.Count; i++) result[i] = (T)(object)found[i];
                return result;
            }
        }

        /// <summary>Runs when the component is added (not when copied by Instantiate).</summary>
        internal virtual void OnAdded()
        {
        }

        /// <summary>
        /// Copies a component's state into this copy made by Instantiate. The base copies the public
        /// fields that the SDK's own classes declare; the stand-in's classes add their own state.
        /// </summary>
        internal virtual void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            PlayerLoop.CopyPublicFields(source, this, map);
        }

        internal static T Remap<T>(T value, Dictionary<Object, Object> map) where T : Object
        {
            if (!ReferenceEquals(value, null) && map.TryGetValue(value, out var copy)) return (T)copy;
            return value;
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get { lock (SceneLock) return enabledValue; }
            set
            {
                lock (SceneLock)
                {
                    if (enabledValue == value) return;
                    enabledValue = value;
                    if (this is MonoBehaviour mb) PlayerLoop.EnabledChanged(mb);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get
            {
                lock (SceneLock) return !destroyed && enabledValue && owner != null && owner.ActiveInHierarchy;
            }
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            enabledValue = ((Behaviour)source).enabledValue;
        }
    }

    public class Transform : Component
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPositionValue;
        Vector3 localScaleValue = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { lock (SceneLock) return parentValue; }
            set => SetParent(value);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves this object under parent (null: to the scene's roots), as the last child.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            lock (SceneLock)
            {
                PlayerLoop.Reparent(this, parent);
            }
        }

        public int childCount
        {
            get { lock (SceneLock) return children.Count; }
        }

        public Transform GetChild(int index)
        {
            lock (SceneLock)
            {
                if (index < 0 || index >= children.Count)
                    throw new UnityException("Transform child out of bounds");
                return children[index];
            }
        }

        public int GetSiblingIndex()
        {
            lock (SceneLock)
            {
                if (parentValue != null) return parentValue.children.IndexOf(this);
                return PlayerLoop.RootIndex(owner);
            }
        }

        public void SetAsLastSibling()
        {
            lock (SceneLock)
            {
                if (parentValue == null) return;
                parentValue.children.Remove(this);
                parentValue.children.Add(this);
            }
        }

        public Vector3 localPosition
        {
            get { lock (SceneLock) return localPositionValue; }
            set { lock (SceneLock) localPositionValue = value; }
        }

        public Vector3 localScale
        {
            get { lock (SceneLock) return localScaleValue; }
            set { lock (SceneLock) localScaleValue = value; }
        }

        /// <summary>
        /// The child at a name or path ("A/B/C"). No prefab supplies the layout, so a missing child
        /// is created as a blank, active object under that path; later lookups return the same one.
        /// </summary>
        public Transform Find(string n)
        {
            if (n == null) throw new ArgumentNullException(nameof(n));
            lock (SceneLock)
            {
                ThrowIfDestroyed();
                Transform current = this;
                foreach (var part in n.Split('/'))
                {
                    if (part.Length == 0) continue;
                    Transform next = null;
                    foreach (var child in current.children)
                    {
                        if (!child.destroyed && child.owner.objectName == part)
                        {
                            next = child;
                            break;
                        }
                    }
                    current = next ?? PlayerLoop.CreateChild(current, part);
                }
                return current;
            }
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            var s = (Transform)source;
            localPositionValue = s.localPositionValue;
            localScaleValue = s.localScaleValue;
        }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 anchoredPositionValue;
        Vector2 sizeDeltaValue;
        Vector2 offsetMinValue;

        internal RectTransform()
        {
        }

        public Vector2 anchoredPosition
        {
            get { lock (SceneLock) return anchoredPositionValue; }
            set { lock (SceneLock) anchoredPositionValue = value; }
        }

        public Vector2 sizeDelta
        {
            get { lock (SceneLock) return sizeDeltaValue; }
            set { lock (SceneLock) sizeDeltaValue = value; }
        }

        public Vector2 offsetMin
        {
            get { lock (SceneLock) return offsetMinValue; }
            set { lock (SceneLock) offsetMinValue = value; }
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            var s = (RectTransform)source;
            anchoredPositionValue = s.anchoredPositionValue;
            sizeDeltaValue = s.sizeDeltaValue;
            offsetMinValue = s.offsetMinValue;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    /// <summary>Thrown, as by the engine, when a destroyed object is used.</summary>
    public class MissingReferenceException : SystemException
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }
}
