// Stand-in for the Unity engine (UnityEngine): not Unity's code; just enough for the game's scripts to run here.
// GameObject: components, activation, lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components_ = new List<Component>();
        internal Transform transform_;
        internal bool activeSelf_ = true;
        internal bool isPrefab_;
        internal bool pendingAwake_;
        string tag_ = "Untagged";

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            base.name = name;
            bool rect = false;
            if (components != null)
            {
                foreach (Type t in components)
                {
                    if (t == typeof(RectTransform))
                    {
                        rect = true;
                    }
                }
            }
            transform_ = rect ? new RectTransform() : new Transform();
            transform_.gameObject_ = this;
            components_.Add(transform_);
            Engine.ObjectCreated(this);
            if (components != null)
            {
                foreach (Type t in components)
                {
                    if (t != null && !typeof(Transform).IsAssignableFrom(t))
                    {
                        AddComponent(t);
                    }
                }
            }
        }

        public Transform transform
        {
            get { return transform_; }
        }

        public string tag
        {
            get { return tag_; }
            // Any string is kept as the tag here, and null becomes "Untagged"; Unity accepts only
            // tags defined in the project's tag list and reports an error for any other.
            set { tag_ = value ?? "Untagged"; }
        }

        public bool activeSelf
        {
            get { return activeSelf_; }
        }

        public void SendMessage(string methodName)
        {
            Engine.Send(this, methodName);
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed_)
                {
                    return false;
                }
                for (Transform t = transform_; t != null; t = t.parent_)
                {
                    if (!t.gameObject_.activeSelf_)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (destroyed_ || activeSelf_ == value)
            {
                return;
            }
            Engine.ChangeActivation(this, () => activeSelf_ = value);
        }

        #region Components

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (destroyed_)
            {
                Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + " because it was destroyed.");
                return null;
            }
            if (componentType == typeof(Transform))
            {
                return transform_;
            }
            if (componentType == typeof(RectTransform))
            {
                EnsureRectTransform();
                return transform_;
            }
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type '" + componentType.Name + "'");
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type t = req.m_Type0;
                if (t == typeof(RectTransform))
                {
                    EnsureRectTransform();
                }
                else if (t != null && t != componentType && GetComponent(t) == null)
                {
                    AddComponent(t);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            // as the inspector does: no null strings, lists or [Serializable] objects in serialised fields
            Serializer.CopyFields(c, c, componentType, new Dictionary<Object, Object>(), 0);
            return AttachComponent(c);
        }

        internal Component AttachComponent(Component c)
        {
            c.gameObject_ = this;
            components_.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        // Replaces a plain Transform by a RectTransform carrying the same parent, children and local values.
        internal void EnsureRectTransform()
        {
            if (transform_ is RectTransform)
            {
                return;
            }
            Transform old = transform_;
            RectTransform rt = new RectTransform();
            rt.gameObject_ = this;
            rt.localPosition_ = old.localPosition_;
            rt.localRotation_ = old.localRotation_;
            rt.localScale_ = old.localScale_;
            rt.parent_ = old.parent_;
            if (old.parent_ != null)
            {
                int i = old.parent_.children_.IndexOf(old);
                old.parent_.children_[i] = rt;
            }
            foreach (Transform child in old.children_)
            {
                child.parent_ = rt;
                rt.children_.Add(child);
            }
            old.children_.Clear();
            old.parent_ = null;
            old.destroyed_ = true;
            components_[components_.IndexOf(old)] = rt;
            transform_ = rt;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components_)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components_)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components_)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                Collect(transform_, includeInactive, list, true);
            }
            return list.Count > 0 ? list[0] : default(T);
        }

        static bool Collect<T>(Transform t, bool includeInactive, List<T> into, bool firstOnly)
        {
            foreach (Component c in t.gameObject_.components_)
            {
                if (c is T found)
                {
                    into.Add(found);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            foreach (Transform child in t.children_)
            {
                if (!includeInactive && !child.gameObject_.activeSelf_)
                {
                    continue;
                }
                if (Collect(child, includeInactive, into, firstOnly) && firstOnly)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        public static GameObject Find(string name)
        {
            return Engine.Find(name);
        }
    }
}
