// Stand-in for the Unity engine (UnityEngine): not Unity's code; just enough for the game's scripts to run here.
// The engine-side loop (not Unity's API): lifecycle calls, destroys, Instantiate, coroutines, scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects_ = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours_ = new List<Behaviour>();
        static readonly List<GameObject> pendingAwake_ = new List<GameObject>();
        static readonly List<Object> pendingDestroy_ = new List<Object>();
        static readonly List<KeyValuePair<Object, double>> delayedDestroy_ = new List<KeyValuePair<Object, double>>();
        static readonly List<Coroutine> coroutines_ = new List<Coroutine>();
        static int deferDepth_;
        static bool inFrame_;
        static int frameSerial_;
        static bool dirty_;
        internal static int pendingScene_ = -1;

        /// <summary>
        /// Each frame advances Time.time by this fixed step times Time.timeScale, unlike Unity,
        /// where a frame's step is the measured real time it took.
        /// </summary>
        public static float FrameStep { get; set; } = 1f / 30f;

        #region Lifecycle

        /// <summary>
        /// Holds no FixedUpdate, so this stub never calls FixedUpdate, which Unity calls on every
        /// physics step.
        /// </summary>
        internal sealed class Life
        {
            public MethodInfo Awake;
            public MethodInfo OnEnable;
            public MethodInfo Start;
            public MethodInfo Update;
            public MethodInfo LateUpdate;
            public MethodInfo OnDisable;
            public MethodInfo OnDestroy;
        }

        static readonly Dictionary<Type, Life> lives_ = new Dictionary<Type, Life>();

        static Life LifeOf(Behaviour b)
        {
            if (b.life_ == null)
            {
                Type type = b.GetType();
                if (!lives_.TryGetValue(type, out Life life))
                {
                    life = new Life
                    {
                        Awake = FindMethod(type, "Awake"),
                        OnEnable = FindMethod(type, "OnEnable"),
                        Start = FindMethod(type, "Start"),
                        Update = FindMethod(type, "Update"),
                        LateUpdate = FindMethod(type, "LateUpdate"),
                        OnDisable = FindMethod(type, "OnDisable"),
                        OnDestroy = FindMethod(type, "OnDestroy"),
                    };
                    lives_[type] = life;
                }
                b.life_ = life;
            }
            return b.life_;
        }

        // The most derived declared method of that name without parameters (private, protected or public).
        static MethodInfo FindMethod(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        static object Call(Behaviour b, MethodInfo m)
        {
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                return null;
            }
        }

        // SendMessage: the method of that name on each MonoBehaviour of the object
        internal static void Send(GameObject go, string name)
        {
            foreach (Component c in go.components_.ToArray())
            {
                if (c is MonoBehaviour b && !b.destroyed_)
                {
                    Call(b, FindMethod(b.GetType(), name));
                }
            }
        }

        static bool IsLive(GameObject go)
        {
            return go != null && !go.destroyed_ && !go.isPrefab_;
        }

        // Awake once, then OnEnable when enabled and active.
        static void Wake(Behaviour b)
        {
            if (b.destroyed_)
            {
                return;
            }
            if (!b.awoken_)
            {
                b.awoken_ = true;
                Call(b, LifeOf(b).Awake);
            }
            if (!b.destroyed_ && b.enabled_ && IsLive(b.gameObject_) && b.gameObject_.activeInHierarchy)
            {
                Enable(b);
            }
        }

        static void Enable(Behaviour b)
        {
            if (b.enabledCalled_)
            {
                return;
            }
            b.enabledCalled_ = true;
            b.EngineEnable();
            Call(b, LifeOf(b).OnEnable);
        }

        static void Disable(Behaviour b)
        {
            if (!b.enabledCalled_)
            {
                return;
            }
            b.enabledCalled_ = false;
            Call(b, LifeOf(b).OnDisable);
            b.EngineDisable();
        }

        static void WakeObject(GameObject go)
        {
            foreach (Component c in go.components_.ToArray())
            {
                if (c is Behaviour b)
                {
                    if (!IsLive(go) || go.pendingAwake_ || !go.activeInHierarchy)
                    {
                        return;
                    }
                    Wake(b);
                }
            }
        }

        static void MarkPending(GameObject go)
        {
            if (!go.pendingAwake_)
            {
                go.pendingAwake_ = true;
                pendingAwake_.Add(go);
            }
        }

        // Deferred Awake/OnEnable of everything created while loading or instantiating.
        static void FlushPending()
        {
            while (pendingAwake_.Count > 0)
            {
                GameObject[] list = pendingAwake_.ToArray();
                pendingAwake_.Clear();
                foreach (GameObject go in list)
                {
                    go.pendingAwake_ = false;
                }
                foreach (GameObject go in list)
                {
                    if (IsLive(go) && go.activeInHierarchy)
                    {
                        WakeObject(go);
                    }
                }
            }
        }

        internal static void ObjectCreated(GameObject go)
        {
            objects_.Add(go);
            if (deferDepth_ > 0)
            {
                MarkPending(go);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.gameObject_;
            if (!(c is Behaviour b))
            {
                return;
            }
            behaviours_.Add(b);
            if (go.isPrefab_)
            {
                return;
            }
            if (deferDepth_ > 0)
            {
                MarkPending(go);
                return;
            }
            if (!go.pendingAwake_ && go.activeInHierarchy)
            {
                Wake(b);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            GameObject go = b.gameObject_;
            if (b.destroyed_ || !IsLive(go) || go.pendingAwake_ || !b.awoken_ || !go.activeInHierarchy)
            {
                return;
            }
            if (b.enabled_)
            {
                Enable(b);
            }
            else
            {
                Disable(b);
            }
        }

        static void Subtree(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject_);
            foreach (Transform child in t.children_)
            {
                Subtree(child, into);
            }
        }

        // Applies a change (SetActive, SetParent) and calls OnEnable/OnDisable for what became (in)active.
        internal static void ChangeActivation(GameObject root, Action change)
        {
            List<GameObject> list = new List<GameObject>();
            Subtree(root.transform_, list);
            bool[] before = new bool[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                before[i] = list[i].activeInHierarchy;
            }
            change();
            for (int i = 0; i < list.Count; i++)
            {
                GameObject go = list[i];
                if (!IsLive(go) || go.pendingAwake_)
                {
                    continue;
                }
                bool now = go.activeInHierarchy;
                if (now && !before[i])
                {
                    WakeObject(go);
                }
                else if (!now && before[i])
                {
                    foreach (Component c in go.components_.ToArray())
                    {
                        if (c is Behaviour b)
                        {
                            Disable(b);
                            if (b is MonoBehaviour mb)
                            {
                                StopCoroutines(mb, null);
                            }
                        }
                    }
                }
            }
        }

        public static void MakePrefab(GameObject go)
        {
            MarkPrefab(go);
        }

        internal static void MarkPrefab(GameObject go)
        {
            List<GameObject> list = new List<GameObject>();
            Subtree(go.transform_, list);
            foreach (GameObject g in list)
            {
                g.isPrefab_ = true;
                if (g.pendingAwake_)
                {
                    g.pendingAwake_ = false;
                    pendingAwake_.Remove(g);
                }
            }
        }

        #endregion

        #region Destroy

        internal static void Destroy(Object obj, float delay)
        {
            if ((object)obj == null || obj.destroyed_)
            {
                return;
            }
            if (delay > 0f)
            {
                delayedDestroy_.Add(new KeyValuePair<Object, double>(obj, Time.time_ + delay));
            }
            else if (inFrame_)
            {
                pendingDestroy_.Add(obj);
            }
            else
            {
                // Outside a frame a zero-delay Destroy takes effect at once here, unlike Unity,
                // where Destroy always waits until after the current update loop.
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed_ || obj.destroying_)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyObject(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
            }
            else
            {
                obj.destroyed_ = true;
            }
        }

        static void DestroyObject(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            Subtree(root.transform_, list);
            foreach (GameObject go in list)
            {
                go.destroying_ = true;
                foreach (Component c in go.components_)
                {
                    c.destroying_ = true;
                }
            }
            foreach (GameObject go in list)
            {
                foreach (Component c in go.components_.ToArray())
                {
                    if (c is Behaviour b)
                    {
                        Disable(b);
                    }
                }
            }
            foreach (GameObject go in list)
            {
                foreach (Component c in go.components_.ToArray())
                {
                    if (c is Behaviour b && b.awoken_)
                    {
                        Call(b, LifeOf(b).OnDestroy);
                    }
                }
            }
            Transform parent = root.transform_.parent_;
            if (parent != null)
            {
                parent.children_.Remove(root.transform_);
                root.transform_.parent_ = null;
            }
            foreach (GameObject go in list)
            {
                foreach (Component c in go.components_)
                {
                    c.destroyed_ = true;
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb, null);
                    }
                }
                go.destroyed_ = true;
                if (go.pendingAwake_)
                {
                    go.pendingAwake_ = false;
                    pendingAwake_.Remove(go);
                }
            }
            dirty_ = true;
        }

        static void DestroyComponent(Component c)
        {
            c.destroying_ = true;
            if (c is Behaviour b)
            {
                Disable(b);
                if (b.awoken_)
                {
                    Call(b, LifeOf(b).OnDestroy);
                }
                if (b is MonoBehaviour mb)
                {
                    StopCoroutines(mb, null);
                }
            }
            if (c.gameObject_ != null)
            {
                c.gameObject_.components_.Remove(c);
            }
            c.destroyed_ = true;
            dirty_ = true;
        }

        static void FlushDestroys()
        {
            for (int i = delayedDestroy_.Count - 1; i >= 0; i--)
            {
                if (Time.time_ >= delayedDestroy_[i].Value - 1e-6)
                {
                    pendingDestroy_.Add(delayedDestroy_[i].Key);
                    delayedDestroy_.RemoveAt(i);
                }
            }
            while (pendingDestroy_.Count > 0)
            {
                Object[] list = pendingDestroy_.ToArray();
                pendingDestroy_.Clear();
                foreach (Object obj in list)
                {
                    DestroyNow(obj);
                }
            }
            Compact();
        }

        static void Compact()
        {
            if (!dirty_)
            {
                return;
            }
            dirty_ = false;
            objects_.RemoveAll(g => g.destroyed_);
            behaviours_.RemoveAll(b => b.destroyed_);
            coroutines_.RemoveAll(c => c.done_);
        }

        #endregion

        #region Instantiate

        internal static Object Clone(Object original, Transform parent, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component oc)
            {
                source = oc.gameObject_;
            }
            if (source == null)
            {
                return original.CloneAsset();
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Object> sources = new List<Object>();
            GameObject root;
            deferDepth_++;
            try
            {
                root = CloneObject(source, null, map, sources);
                foreach (Object src in sources)
                {
                    Object dst = map[src];
                    Serializer.CopyFields(src, dst, src.GetType(), map, 0);
                }
                root.name = source.name + "(Clone)";
                if ((object)parent != null && !parent.destroyed_)
                {
                    root.transform_.parent_ = parent;
                    parent.children_.Add(root.transform_);
                    if (parent.gameObject_.isPrefab_)
                    {
                        MarkPrefab(root);
                    }
                }
                if (hasPose)
                {
                    root.transform_.position = position;
                    root.transform_.rotation = rotation;
                }
            }
            finally
            {
                deferDepth_--;
            }
            if (deferDepth_ == 0)
            {
                FlushPending();
            }
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneObject(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Object> sources)
        {
            GameObject go = src.transform_ is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            go.activeSelf_ = src.activeSelf_;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform_] = go.transform_;
            sources.Add(src.transform_);
            if (parent != null)
            {
                go.transform_.parent_ = parent;
                parent.children_.Add(go.transform_);
            }
            foreach (Component c in src.components_.ToArray())
            {
                if (c is Transform)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(copy);
                map[c] = copy;
                sources.Add(c);
            }
            foreach (Transform child in src.transform_.children_.ToArray())
            {
                CloneObject(child.gameObject_, go.transform_, map, sources);
            }
            return go;
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (owner.gameObject_ != null && !owner.gameObject_.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            coroutines_.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines_)
            {
                if (ReferenceEquals(co.owner_, owner) && (routine == null || ReferenceEquals(co.routine_, routine)))
                {
                    co.done_ = true;
                }
            }
        }

        static void Step(Coroutine co)
        {
            co.stamp_ = frameSerial_;
            co.wait_ = null;
            while (!co.done_)
            {
                if (co.stack_.Count == 0)
                {
                    co.done_ = true;
                    return;
                }
                IEnumerator top = co.stack_.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                    co.done_ = true;
                    return;
                }
                if (co.done_)
                {
                    return;
                }
                if (!more)
                {
                    co.stack_.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator sub)
                {
                    co.stack_.Push(sub);
                    continue;
                }
                co.wait_ = y;
                if (y is WaitForSeconds w)
                {
                    co.resumeAt_ = Time.time_ + w.seconds_;
                }
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            object w = co.wait_;
            if (co.stamp_ == frameSerial_)
            {
                return false;
            }
            if (w is WaitForSeconds)
            {
                return Time.time_ >= co.resumeAt_ - 1e-6;
            }
            if (w is Coroutine other)
            {
                return other.done_;
            }
            return true;
        }

        static void StepCoroutines()
        {
            foreach (Coroutine co in coroutines_.ToArray())
            {
                if (co.done_)
                {
                    continue;
                }
                if (co.owner_.destroyed_)
                {
                    co.done_ = true;
                    continue;
                }
                bool ready;
                try
                {
                    ready = Ready(co);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                    co.done_ = true;
                    continue;
                }
                if (ready)
                {
                    Step(co);
                }
            }
            coroutines_.RemoveAll(c => c.done_);
        }

        #endregion

        #region Scenes

        sealed class SceneEntry
        {
            public string Name;
            public Action Builder;
        }

        static readonly Dictionary<int, SceneEntry> scenes_ = new Dictionary<int, SceneEntry>();
        internal static int activeScene_;

        internal static void RegisterScene(int index, string name, Action builder)
        {
            scenes_[index] = new SceneEntry { Name = name ?? "", Builder = builder };
        }

        internal static void RequestScene(int index)
        {
            if (!scenes_.ContainsKey(index))
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (inFrame_)
            {
                pendingScene_ = index;
            }
            else
            {
                // Outside a frame the scene is swapped at once here, unlike Unity, where
                // SceneManager.LoadScene finishes loading only in the next frame.
                ApplyScene(index);
            }
        }

        static void ApplyScene(int index)
        {
            pendingScene_ = -1;
            foreach (GameObject go in objects_.ToArray())
            {
                if (IsLive(go) && go.transform_.parent_ == null)
                {
                    DestroyNow(go);
                }
            }
            FlushDestroys();
            delayedDestroy_.RemoveAll(p => p.Key.destroyed_);
            activeScene_ = index;
            Load(scenes_[index].Builder);
        }

        #endregion

        #region The loop

        // One frame; the UI events the start passes (clicks, pointer events) are handled in it, before Update, as the EventSystem does.
        public static void Frame(Action events = null)
        {
            if (inFrame_)
            {
                throw new InvalidOperationException("Engine.Frame() called inside a frame.");
            }
            inFrame_ = true;
            frameSerial_++;
            try
            {
                if (pendingScene_ >= 0)
                {
                    ApplyScene(pendingScene_);
                }
                RunStarts();
                if (events != null)
                {
                    try
                    {
                        events();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.ToString());
                    }
                }
                foreach (Behaviour b in behaviours_.ToArray())
                {
                    if (b.started_ && b.enabledCalled_ && !b.destroyed_ && IsLive(b.gameObject_))
                    {
                        Call(b, LifeOf(b).Update);
                    }
                }
                StepCoroutines();
                foreach (Behaviour b in behaviours_.ToArray())
                {
                    if (b.started_ && b.enabledCalled_ && !b.destroyed_ && IsLive(b.gameObject_))
                    {
                        Call(b, LifeOf(b).LateUpdate);
                    }
                }
                foreach (Behaviour b in behaviours_.ToArray())
                {
                    if (b.enabledCalled_ && !b.destroyed_ && IsLive(b.gameObject_))
                    {
                        b.EngineTick(FrameStep);
                    }
                }
                FlushDestroys();
                if (pendingScene_ >= 0)
                {
                    ApplyScene(pendingScene_);
                    FlushDestroys();
                }
            }
            finally
            {
                Input.EndFrame();
                Time.time_ += FrameStep * Time.timeScale;
                inFrame_ = false;
            }
        }

        static void RunStarts()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                bool any = false;
                foreach (Behaviour b in behaviours_.ToArray())
                {
                    if (!b.started_ && b.enabledCalled_ && !b.destroyed_ && IsLive(b.gameObject_))
                    {
                        b.started_ = true;
                        any = true;
                        if (Call(b, LifeOf(b).Start) is IEnumerator routine && b is MonoBehaviour mb && !mb.destroyed_)
                        {
                            mb.StartCoroutine(routine);
                        }
                    }
                }
                if (!any)
                {
                    return;
                }
            }
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameStep - 1e-4);
            for (int i = 0; i < frames && !Application.isQuitRequested; i++)
            {
                Frame();
            }
        }

        public static void Load(Action build)
        {
            deferDepth_++;
            try
            {
                build();
            }
            finally
            {
                deferDepth_--;
                if (deferDepth_ == 0)
                {
                    FlushPending();
                }
            }
        }

        public static void Reset()
        {
            inFrame_ = false;
            foreach (GameObject go in objects_.ToArray())
            {
                if (!go.destroyed_ && go.transform_.parent_ == null)
                {
                    DestroyNow(go);
                }
            }
            objects_.Clear();
            behaviours_.Clear();
            coroutines_.Clear();
            pendingAwake_.Clear();
            pendingDestroy_.Clear();
            delayedDestroy_.Clear();
            deferDepth_ = 0;
            pendingScene_ = -1;
            activeScene_ = 0;
            dirty_ = false;
            FrameStep = 1f / 30f;
            Resources.Clear();
            Input.ResetState();
            Time.ResetState();
            Application.isQuitRequested = false;
            Random.InitState(0);
            Screen.width = 1920;
            Screen.height = 1080;
        }

        #endregion

        #region Queries

        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject go in objects_)
            {
                if (!IsLive(go) || go.name != path[path.Length - 1] || !go.activeInHierarchy)
                {
                    continue;
                }
                Transform t = go.transform_;
                bool match = true;
                for (int i = path.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent_;
                    match = t != null && t.gameObject_.name == path[i];
                }
                if (match && (!name.StartsWith("/") || t.parent_ == null))
                {
                    return go;
                }
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in objects_)
            {
                if (IsLive(go) && go.activeInHierarchy)
                {
                    if (go is T g)
                    {
                        return g;
                    }
                    foreach (Component c in go.components_)
                    {
                        if (c is T t && !c.destroyed_)
                        {
                            return t;
                        }
                    }
                }
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (GameObject go in objects_)
            {
                if (IsLive(go) && go.activeInHierarchy)
                {
                    if (go is T g)
                    {
                        list.Add(g);
                    }
                    foreach (Component c in go.components_)
                    {
                        if (c is T t && !c.destroyed_)
                        {
                            list.Add(t);
                        }
                    }
                }
            }
            return list.ToArray();
        }

        #endregion
    }

    // Copies the fields Unity serialises, for Instantiate.
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fields_ = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> serializable_ = new Dictionary<Type, bool>();
        const int MaxDepth = 10;

        static FieldInfo[] FieldsOf(Type t)
        {
            if (!fields_.TryGetValue(t, out FieldInfo[] result))
            {
                List<FieldInfo> list = new List<FieldInfo>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                    {
                        continue;
                    }
                    if (!IsSerializable(f.FieldType))
                    {
                        continue;
                    }
                    list.Add(f);
                }
                result = list.ToArray();
                fields_[t] = result;
            }
            return result;
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static bool IsSerializable(Type t)
        {
            if (serializable_.TryGetValue(t, out bool ok))
            {
                return ok;
            }
            serializable_[t] = false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                ok = true;
            }
            else if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface)
            {
                ok = false;
            }
            else if (t.IsArray)
            {
                ok = t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            }
            else if (IsList(t))
            {
                ok = IsElement(t.GetGenericArguments()[0]);
            }
            else if (t.Namespace != null && t.Namespace.StartsWith("System"))
            {
                ok = false;
            }
            else if (t.Assembly == typeof(Object).Assembly)
            {
                ok = t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
            }
            else
            {
                ok = t.IsDefined(typeof(SerializableAttribute), false);
            }
            serializable_[t] = ok;
            return ok;
        }

        static bool IsElement(Type t)
        {
            return !t.IsArray && !IsList(t) && IsSerializable(t);
        }

        internal static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in FieldsOf(t))
                {
                    f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, depth));
                }
            }
        }

        static object NewInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        static bool DeepCopied(Type t)
        {
            return !typeof(Object).IsAssignableFrom(t) && !t.IsPrimitive && !t.IsEnum && t != typeof(string)
                && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object Copy(object v, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (v == null)
            {
                // Unity serialises no nulls: empty strings, arrays, lists and fresh [Serializable] objects.
                if (declared == typeof(string))
                {
                    return "";
                }
                if (declared.IsArray)
                {
                    return Array.CreateInstance(declared.GetElementType(), 0);
                }
                if (IsList(declared))
                {
                    return Activator.CreateInstance(declared);
                }
                if (!declared.IsAbstract && DeepCopied(declared) && depth < MaxDepth)
                {
                    return NewInstance(declared);
                }
                return null;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out Object clone) ? clone : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string)
            {
                return v;
            }
            if (t.IsArray)
            {
                Array a = (Array)v;
                Type e = t.GetElementType();
                Array copy = Array.CreateInstance(e, a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    copy.SetValue(Copy(a.GetValue(i), e, map, depth), i);
                }
                return copy;
            }
            if (IsList(t))
            {
                IList list = (IList)v;
                Type e = t.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    copy.Add(Copy(item, e, map, depth));
                }
                return copy;
            }
            if (DeepCopied(t) && IsSerializable(t))
            {
                if (depth >= MaxDepth)
                {
                    return t.IsValueType ? v : null;
                }
                object copy = NewInstance(t);
                CopyFields(v, copy, t, map, depth + 1);
                return copy;
            }
            // Plain engine structs (Vector3, Color, ...) are values.
            return v;
        }
    }

    #region Coroutines and yield instructions

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner_;
        internal readonly IEnumerator routine_;
        internal readonly Stack<IEnumerator> stack_ = new Stack<IEnumerator>();
        internal object wait_;
        internal double resumeAt_;
        internal int stamp_;
        internal bool done_;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            owner_ = owner;
            routine_ = routine;
            stack_.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds_;

        public WaitForSeconds(float seconds)
        {
            seconds_ = seconds;
        }
    }

    #endregion
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Carries only buildIndex, unlike Unity's Scene, which also gives name, path and load state.
    /// </summary>
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.RequestScene(sceneBuildIndex);
        }

        public static Scene GetActiveScene()
        {
            return new Scene { buildIndex = Engine.activeScene_ };
        }

        // Engine-side: the start registers a builder per scene index.
        public static void RegisterScene(int index, string name, Action builder)
        {
            Engine.RegisterScene(index, name, builder);
        }
    }
}
