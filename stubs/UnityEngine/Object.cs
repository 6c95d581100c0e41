// Stand-in for the Unity engine (UnityEngine): not Unity's code; just enough for the game's scripts to run here.
// Object model: Object (Unity null semantics), Component, Behaviour, MonoBehaviour, and the inspector attributes.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Object
    {
        static int nextId_;

        internal int id_;
        internal bool destroyed_;
        internal bool destroying_;
        string name_ = "";

        public Object()
        {
            id_ = ++nextId_;
        }

        public virtual string name
        {
            get { return name_; }
            set { name_ = value ?? ""; }
        }

        public int GetInstanceID()
        {
            return id_;
        }

        static bool IsNull(Object o)
        {
            return (object)o == null || o.destroyed_;
        }

        public static bool operator ==(Object x, Object y)
        {
            if ((object)x != null && (object)y != null)
            {
                return ReferenceEquals(x, y);
            }
            return IsNull(x) && IsNull(y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other) || (other == null && destroyed_);
        }

        public override int GetHashCode()
        {
            return id_;
        }

        public override string ToString()
        {
            return destroyed_ ? "null" : name + " (" + GetType().FullName + ")";
        }

        // Copy of a plain asset (Sprite, Material, ...) for Instantiate.
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.id_ = ++nextId_;
            copy.destroyed_ = false;
            copy.destroying_ = false;
            copy.name = name + "(Clone)";
            return copy;
        }

        public static void Destroy(Object obj)
        {
            Engine.Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            Engine.Destroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Engine.Clone(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Engine.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Engine.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original)
        {
            return Engine.Clone(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Engine.Clone(original, null, true, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.FindObjectOfType<T>();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.FindObjectsOfType<T>();
        }
    }

    public class Component : Object
    {
        internal GameObject gameObject_;

        public GameObject gameObject
        {
            get { return gameObject_; }
        }

        public Transform transform
        {
            get { return gameObject_ != null ? gameObject_.transform_ : null; }
        }

        public override string name
        {
            get { return gameObject_ != null ? gameObject_.name : base.name; }
            set
            {
                if (gameObject_ != null)
                {
                    gameObject_.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public T GetComponent<T>()
        {
            return gameObject_.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject_.GetComponentInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool enabled_ = true;

        // Lifecycle state kept by the engine.
        internal bool awoken_;
        internal bool enabledCalled_;
        internal bool started_;
        internal Engine.Life life_;

        public bool enabled
        {
            get { return enabled_; }
            set
            {
                if (enabled_ == value)
                {
                    return;
                }
                enabled_ = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabled_ && !destroyed_ && gameObject_ != null && gameObject_.activeInHierarchy; }
        }

        // Engine-side hooks for the stand-in's own components (audio, ...).
        internal virtual void EngineEnable()
        {
        }

        internal virtual void EngineDisable()
        {
        }

        internal virtual void EngineTick(float unscaledDelta)
        {
        }
    }

    /// <summary>
    /// Only the IEnumerator form of StartCoroutine exists in this stub, while Unity's MonoBehaviour
    /// also starts coroutines by method name and offers StopCoroutine, Invoke and more.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }
    }

    #region Attributes

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
        protected PropertyAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        /// <summary>
        /// The stub discards min and max, while Unity's RangeAttribute keeps them in public min and
        /// max fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// This stub takes a single required type, and AddComponent reads only m_Type0; Unity's
        /// RequireComponent also has constructors taking two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    #endregion
}
