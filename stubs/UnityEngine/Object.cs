// Part of a plain stand-in for the Unity engine that lets the SDK's code run outside the engine.
// It is not the engine: it keeps only what the SDK's code calls, written from those callers.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything that lives in the stand-in's single scene or is loaded as an asset.
    /// A destroyed object compares equal to null and is false as a bool, as in the engine.
    /// </summary>
    public class Object
    {
        /// <summary>
        /// The one lock of the scene. The frame loop holds it while it steps a frame, and every
        /// member of the stand-in that reads or changes objects takes it. It is a plain re-entrant
        /// Monitor, so callers may also hold it around several calls.
        /// </summary>
        public static readonly object SceneLock = new object();

        internal volatile bool destroyed;
        internal string objectName = string.Empty;

        public string name
        {
            get { lock (SceneLock) return GetName(); }
            set { lock (SceneLock) SetName(value); }
        }

        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value ?? string.Empty;

        static bool IsDead(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xDead = IsDead(x), yDead = IsDead(y);
            if (xDead || yDead) return xDead && yDead;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsDead(exists);

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (ReferenceEquals(o, null) && other != null) return false;
            return this == o;
        }

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => $"{GetName()} ({GetType().FullName})";

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        /// <summary>
        /// Copies a GameObject (or a component's GameObject) with its children and components and
        /// places the copy in the scene, under parent if given. Awake and OnEnable run on the copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            if (IsDead(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            lock (SceneLock)
            {
                return (T)PlayerLoop.Instantiate(original, parent);
            }
        }

        /// <summary>
        /// Removes the object at once: a GameObject with its children, or one component. OnDisable
        /// and OnDestroy run on the components that were woken.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsDead(obj)) return;
            lock (SceneLock)
            {
                PlayerLoop.Destroy(obj);
            }
        }

        /// <summary>There is one scene that is never unloaded, so this only checks its argument.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if (ReferenceEquals(target, null))
                throw new ArgumentNullException(nameof(target));
        }

        /// <summary>The first live component (or GameObject) of type T on an active object of the scene.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            lock (SceneLock)
            {
                return (T)PlayerLoop.FindObjectOfType(typeof(T));
            }
        }

        internal void ThrowIfDestroyed()
        {
            if (destroyed)
                throw new MissingReferenceException($"The object of type '{GetType().Name}' has been destroyed but you are still trying to access it.");
        }

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    /// <summary>Adding a component with this attribute first adds the components it names.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponentAttribute : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponentAttribute(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponentAttribute(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }

        public RequireComponentAttribute(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
            m_Type2 = requiredComponent3;
        }
    }
}

namespace UnityEngine.Scripting
{
    /// <summary>Marks code that the engine's stripping must keep. Nothing is stripped here.</summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute
    {
    }
}
