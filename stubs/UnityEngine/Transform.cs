// Stand-in for the Unity engine (UnityEngine): not Unity's code; just enough for the game's scripts to run here.
// Transform hierarchy (local/world position, rotation, scale) and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [SerializeField] internal Vector3 localPosition_;
        [SerializeField] internal Quaternion localRotation_ = Quaternion.identity;
        [SerializeField] internal Vector3 localScale_ = Vector3.one;
        internal Transform parent_;
        internal readonly List<Transform> children_ = new List<Transform>();

        internal Transform()
        {
        }

        #region Local and world values

        public Vector3 localPosition
        {
            get { return localPosition_; }
            set { localPosition_ = value; }
        }

        public Quaternion localRotation
        {
            get { return localRotation_; }
            set { localRotation_ = value; }
        }

        public Vector3 localScale
        {
            get { return localScale_; }
            set { localScale_ = value; }
        }

        public Vector3 position
        {
            get { return parent_ == null ? localPosition_ : parent_.TransformPoint(localPosition_); }
            set { localPosition_ = parent_ == null ? value : parent_.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get
            {
                Quaternion q = localRotation_;
                for (Transform t = parent_; t != null; t = t.parent_)
                {
                    q = t.localRotation_ * q;
                }
                return q;
            }
            set
            {
                localRotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value;
            }
        }

        // Product of the local scales up the hierarchy (rotation with non-uniform scale is approximated).
        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScale_;
                for (Transform t = parent_; t != null; t = t.parent_)
                {
                    s = Vector3.Scale(t.localScale_, s);
                }
                return s;
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            for (Transform t = this; t != null; t = t.parent_)
            {
                point = t.localPosition_ + t.localRotation_ * Vector3.Scale(t.localScale_, point);
            }
            return point;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            List<Transform> chain = new List<Transform>();
            for (Transform t = this; t != null; t = t.parent_)
            {
                chain.Add(t);
            }
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                Transform t = chain[i];
                point = Divide(Quaternion.Inverse(t.localRotation_) * (point - t.localPosition_), t.localScale_);
            }
            return point;
        }

        static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);
        }

        #endregion

        #region Hierarchy

        /// <summary>
        /// This parent is read-only. In Unity, assigning parent reparents the transform and keeps
        /// its world position, rotation and scale.
        /// </summary>
        public Transform parent
        {
            get { return parent_; }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parent_ != null)
                {
                    t = t.parent_;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return children_.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children_.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return children_[index];
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parent_)
            {
                if (ReferenceEquals(t, parent))
                {
                    return true;
                }
            }
            return false;
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent != null && parent.destroyed_)
            {
                parent = null;
            }
            if (ReferenceEquals(parent, parent_))
            {
                return;
            }
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("Can't make " + name + " a child of itself or of its own child.");
                return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            Engine.ChangeActivation(gameObject_, () =>
            {
                if (parent_ != null)
                {
                    parent_.children_.Remove(this);
                }
                parent_ = parent;
                if (parent != null)
                {
                    parent.children_.Add(this);
                    if (parent.gameObject_.isPrefab_)
                    {
                        Engine.MarkPrefab(gameObject_);
                    }
                }
                if (worldPositionStays)
                {
                    rotation = worldRot;
                    localScale_ = parent != null ? Divide(worldScale, parent.lossyScale) : worldScale;
                    position = worldPos;
                }
            });
        }

        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in cur.children_)
                {
                    if (child.gameObject_.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                cur = next;
            }
            return cur;
        }

        public IEnumerator GetEnumerator()
        {
            return children_.ToArray().GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// Only sizeDelta is kept. Unity's RectTransform also has anchors, pivot and anchoredPosition,
    /// none of which exist here.
    /// </summary>
    public class RectTransform : Transform
    {
        [SerializeField] internal Vector2 sizeDelta_ = new Vector2(100f, 100f);

        internal RectTransform()
        {
        }

        public Vector2 sizeDelta
        {
            get { return sizeDelta_; }
            set { sizeDelta_ = value; }
        }
    }

    public class UnityException : System.Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
