// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform). It keeps the object tree and runs the lifecycle the way
// Unity does (Awake and OnEnable on AddComponent, OnEnable/OnDisable on activation, Destroy at the end
// of the frame with OnDisable and OnDestroy); the frame loop itself is in CoreLoop.cs. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Every GameObject is listed in the static GameObject.s_All from its construction until its
    /// destruction, and FindObjectOfType walks that list in creation order. Aliveness rests on
    /// m_Destroyed alone, which the implicit bool, == and the component lookups read, so an object
    /// passed to Destroy still answers as alive until DestroyNow runs for it. Instantiate builds
    /// the clone tree inactive, copies fields through ObjectCloner with references remapped into
    /// the clone, and only then activates it, so Awake on the clones already sees the copied
    /// values.
    /// </summary>
    public class Object
    {
        string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyPending;

        public string name
        {
            get { return GetObjectName(); }
            set { SetObjectName(value); }
        }

        internal virtual string GetObjectName() { return m_Name; }
        internal virtual void SetObjectName(string value) { m_Name = value; }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        #region null semantics

        static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.m_Destroyed;
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            // Two different destroyed objects count as equal here because both are dead, while
            // Unity compares their instance IDs and answers false for them.
            if (!xAlive && !yAlive) return true;
            if (!xAlive || !yAlive) return false;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        #endregion

        #region Instantiate

        public static T Instantiate<T>(T original) where T : Object
        {
            if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go != null || comp != null)
            {
                GameObject source = go != null ? go : comp.gameObject;
                Dictionary<Object, Object> map = new Dictionary<Object, Object>();
                GameObject clone = ObjectCloner.CloneTree(source, map);
                clone.m_Name = source.name + "(Clone)";
                ObjectCloner.CopyComponentFields(map);
                clone.ActivateTree(true);
                return (T)map[original];
            }
            T copy = (T)ObjectCloner.MemberwiseCopy(original);
            copy.m_Name = original.name + "(Clone)";
            copy.m_Destroyed = false;
            copy.m_DestroyPending = false;
            return copy;
        }

        #endregion

        #region Destroy

        // Unity destroys at the end of the current frame; until then the object stays alive.
        public static void Destroy(Object obj)
        {
            if (!IsAlive(obj) || obj.m_DestroyPending) return;
            obj.m_DestroyPending = true;
            FrameLoop.ScheduleDestroy(obj);
        }

        internal void DestroyNow()
        {
            if (m_Destroyed) return;
            GameObject go = this as GameObject;
            Component comp = this as Component;
            if (go != null) go.DestroyGameObject();
            else if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    m_DestroyPending = false;
                    return;
                }
                comp.DestroyComponent();
            }
            else m_Destroyed = true;
        }

        // No scene is ever unloaded here (SceneManager only records names), so every object already stays.
        public static void DontDestroyOnLoad(Object target) { }

        #endregion

        #region Find

        /// <summary>
        /// Only components on active GameObjects are searched, so asking for GameObject or for a
        /// type that is not a component gives null here, whereas Unity can return such objects too.
        /// </summary>
        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in GameObject.s_All)
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        #endregion
    }

    #region GameObject

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;

        /// <summary>
        /// Any int is kept here, while Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer;
        string m_Tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            s_All.Add(this);
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any string is kept as the tag, while Unity throws for a tag that is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        #region Active state

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            // A destroyed object ignores the call here, while Unity throws a
            // MissingReferenceException for a call on a destroyed object.
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive) ActivateTree(isActive);
        }

        // Runs the messages for this object and its subtree after its activeInHierarchy changed to 'active':
        // Awake (the first time) and OnEnable on activation, OnDisable on deactivation.
        internal void ActivateTree(bool active)
        {
            if (m_Destroyed) return;
            if (active && !activeInHierarchy) return;
            if (!active)
            {
                foreach (Component c in m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_Destroyed) mb.Deactivate();
                }
            }
            else
            {
                foreach (Component c in m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_Destroyed && activeInHierarchy) mb.Activate();
                }
            }
            foreach (Transform child in m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) child.m_GameObject.ActivateTree(active);
        }

        #endregion

        #region Components

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return null;
            if (componentType == typeof(RectTransform))
            {
                if (m_Transform is RectTransform) return null;
                return m_Transform.ReplaceWithRectTransform();
            }
            Component c = (Component)ObjectCloner.CreateComponentInstance(componentType);
            AttachComponent(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && activeInHierarchy) mb.Activate();
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) FrameLoop.Register(mb);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T) list.Add((T)(object)c);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        // The first on this object or its active children, depth first.
        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : default(T);
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T) list.Add((T)(object)c);
            foreach (Transform child in m_Transform.m_Children)
                if (!child.m_GameObject.m_Destroyed) child.m_GameObject.CollectInChildren(list, includeInactive);
        }

        #endregion

        #region Messages

        // As Unity: every MonoBehaviour on this object that has a method of that name (any access level,
        // declared or inherited, taking no parameter or the value) gets it; with RequireReceiver, no
        // receiver at all is an error. Inactive objects get nothing.
        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal bool Deliver(string methodName, object value)
        {
            if (m_Destroyed || !activeInHierarchy) return false;
            bool received = false;
            foreach (Component c in m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                MethodInfo m = MessageCache.Find(mb.GetType(), methodName, value == null ? -1 : -2);
                if (m == null) continue;
                received = true;
                FrameLoop.Call(mb, m, m.GetParameters().Length == 1 ? new object[] { value } : null);
            }
            return received;
        }

        #endregion

        #region Destroy

        internal void DestroyGameObject()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) ActivateTree(false);
            DestroyTreeCallbacks();
            if (m_Transform.m_Parent != null) m_Transform.m_Parent.m_Children.Remove(m_Transform);
            m_Transform.m_Parent = null;
        }

        void DestroyTreeCallbacks()
        {
            foreach (Component c in m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed) mb.CallOnDestroy();
            }
            foreach (Transform child in m_Transform.m_Children.ToArray())
                child.m_GameObject.DestroyTreeCallbacks();
            foreach (Component c in m_Components)
            {
                c.m_Destroyed = true;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) FrameLoop.Unregister(mb);
            }
            m_Destroyed = true;
            s_All.Remove(this);
        }

        #endregion
    }

    #endregion

    #region Component, Behaviour, MonoBehaviour

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }

        public Transform transform { get { return m_GameObject != null ? m_GameObject.m_Transform : null; } }

        internal override string GetObjectName() { return m_GameObject != null ? m_GameObject.name : base.GetObjectName(); }
        internal override void SetObjectName(string value)
        {
            if (m_GameObject != null) m_GameObject.name = value;
            else base.SetObjectName(value);
        }

        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }

        // The message goes to this object and then to each of its parents.
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            for (Transform t = transform; t != null; t = t.m_Parent)
                received |= t.m_GameObject.Deliver(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal virtual void DestroyComponent()
        {
            m_Destroyed = true;
            if (m_GameObject != null) m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                OnEnabledChanged();
            }
        }

        internal virtual void OnEnabledChanged() { }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && m_GameObject != null && !m_Destroyed && m_GameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_OnEnableCalled; // OnEnable ran and OnDisable did not yet

        #region Lifecycle (engine side)

        // The object became active in the hierarchy (or the component was added to an active one).
        internal void Activate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                FrameLoop.SendLifecycle(this, "Awake");
                if (m_Destroyed) return;
            }
            if (m_Enabled && !m_OnEnableCalled && m_GameObject.activeInHierarchy)
            {
                m_OnEnableCalled = true;
                FrameLoop.SendLifecycle(this, "OnEnable");
            }
        }

        // The object is leaving the active hierarchy: OnDisable, and its coroutines stop, as in Unity.
        internal void Deactivate()
        {
            if (m_OnEnableCalled)
            {
                m_OnEnableCalled = false;
                FrameLoop.SendLifecycle(this, "OnDisable");
            }
            FrameLoop.StopCoroutines(this, null);
        }

        internal override void OnEnabledChanged()
        {
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy || !m_Awoken) return;
            if (m_Enabled && !m_OnEnableCalled)
            {
                m_OnEnableCalled = true;
                FrameLoop.SendLifecycle(this, "OnEnable");
            }
            else if (!m_Enabled && m_OnEnableCalled)
            {
                m_OnEnableCalled = false;
                FrameLoop.SendLifecycle(this, "OnDisable");
            }
        }

        internal void CallOnDestroy()
        {
            Deactivate();
            // OnDestroy only reaches objects that have been active (were awoken).
            if (m_Awoken) FrameLoop.SendLifecycle(this, "OnDestroy");
        }

        internal override void DestroyComponent()
        {
            CallOnDestroy();
            FrameLoop.Unregister(this);
            base.DestroyComponent();
        }

        #endregion

        #region Coroutines

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return FrameLoop.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = MessageCache.Find(GetType(), methodName, value == null ? -1 : 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
            IEnumerator routine = (IEnumerator)m.Invoke(this, args);
            return FrameLoop.StartCoroutine(this, routine, methodName);
        }

        // Stops the coroutines of this behaviour started with that method name.
        public void StopCoroutine(string methodName)
        {
            FrameLoop.StopCoroutines(this, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) FrameLoop.StopCoroutine(routine);
        }

        #endregion
    }

    #endregion

    #region Transform

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

        #region Local values

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        #endregion

        #region World values

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.WorldToLocalPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        // Component-wise product of the scales up the tree (exact without rotated, non-uniform parents).
        public Vector3 lossyScale
        {
            get
            {
                if (m_Parent == null) return m_LocalScale;
                return Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
            }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            return localToWorldMatrix.MultiplyPoint3x4(position);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            return WorldToLocalPoint(position);
        }

        // The inverse of localToWorldMatrix applied to a point, undone one level at a time.
        Vector3 WorldToLocalPoint(Vector3 world)
        {
            Vector3 p = m_Parent == null ? world : m_Parent.WorldToLocalPoint(world);
            p = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(m_LocalScale.x != 0f ? p.x / m_LocalScale.x : 0f,
                               m_LocalScale.y != 0f ? p.y / m_LocalScale.y : 0f,
                               m_LocalScale.z != 0f ? p.z / m_LocalScale.z : 0f);
        }

        #endregion

        #region Moving

        // Space.Self: the translation is along this transform's own axes.
        public void Translate(Vector3 translation)
        {
            position = position + rotation * translation;
        }

        public void Translate(float x, float y, float z)
        {
            Translate(new Vector3(x, y, z));
        }

        // Space.Self: the rotation is applied about this transform's own axes.
        public void Rotate(Vector3 eulers)
        {
            m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle));
        }

        #endregion

        #region Hierarchy

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        // As Unity's parent setter: the world position, rotation and scale stay.
        void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) return;
            for (Transform t = parent; t != null; t = t.m_Parent)
                if (t == this) { Debug.LogError("A transform cannot be parented to itself or a child."); return; }

            GameObject go = m_GameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;

            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = parent;
            if (parent != null) parent.m_Children.Add(this);

            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                if (parent == null) m_LocalScale = worldScale;
                else
                {
                    Vector3 ps = parent.lossyScale;
                    m_LocalScale = new Vector3(ps.x != 0f ? worldScale.x / ps.x : 0f,
                                               ps.y != 0f ? worldScale.y / ps.y : 0f,
                                               ps.z != 0f ? worldScale.z / ps.z : 0f);
                }
            }

            bool isActive = go.activeInHierarchy;
            if (wasActive != isActive) go.ActivateTree(isActive);
        }

        public Transform GetChild(int index)
        {
            // The exception type differs from Unity, which throws a UnityException with this
            // message.
            if (index < 0 || index >= m_Children.Count) throw new ArgumentOutOfRangeException("index", "Transform child out of bounds");
            return m_Children[index];
        }

        // Finds a child by name, or by a path of names separated by '/'; inactive children too.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform child in current.m_Children)
                    if (child.name == part) { next = child; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        /// <summary>
        /// A foreach walks a snapshot of the children taken when it starts, so a child reparented
        /// during the loop is still visited, while Unity's enumerator reads the live child list by
        /// index.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_Children.ToArray().GetEnumerator();
        }

        // Replaces this Transform by a RectTransform on the same object, keeping its place in the tree.
        internal RectTransform ReplaceWithRectTransform()
        {
            RectTransform rt = new RectTransform();
            rt.m_GameObject = m_GameObject;
            rt.m_LocalPosition = m_LocalPosition;
            rt.m_LocalRotation = m_LocalRotation;
            rt.m_LocalScale = m_LocalScale;
            rt.m_Parent = m_Parent;
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = rt;
            foreach (Transform child in m_Children) { child.m_Parent = rt; rt.m_Children.Add(child); }
            m_Children.Clear();
            m_GameObject.m_Components[m_GameObject.m_Components.IndexOf(this)] = rt;
            m_GameObject.m_Transform = rt;
            m_Destroyed = true;
            return rt;
        }

        internal void CopyLocalFrom(Transform other)
        {
            m_LocalPosition = other.m_LocalPosition;
            m_LocalRotation = other.m_LocalRotation;
            m_LocalScale = other.m_LocalScale;
            RectTransform rt = this as RectTransform, otherRt = other as RectTransform;
            if (rt != null && otherRt != null)
            {
                rt.pivot = otherRt.pivot;
                rt.sizeDelta = otherRt.sizeDelta;
            }
        }

        #endregion
    }

    // No anchors are kept: the rectangle is sizeDelta placed around the pivot.
    public sealed class RectTransform : Transform
    {
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Rect rect
        {
            get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    #endregion

    #region Reflection helpers

    // Finds message methods (Awake, Update, SendMessage targets...) by name on a type and its base types,
    // whatever their access level, as Unity does. Cached per type and name.
    internal static class MessageCache
    {
        static readonly Dictionary<string, MethodInfo> s_Cache = new Dictionary<string, MethodInfo>();

        // paramCount: 0 = no parameters, 1 = exactly one, -1 = none preferred, else one,
        // -2 = one preferred, else none.
        public static MethodInfo Find(Type type, string name, int paramCount)
        {
            string key = type.AssemblyQualifiedName + "|" + name + "|" + paramCount;
            MethodInfo found;
            if (s_Cache.TryGetValue(key, out found)) return found;
            found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo fallback = null;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (paramCount == 0 && n == 0) { found = m; break; }
                    if (paramCount == 1 && n == 1) { found = m; break; }
                    if (paramCount == -1)
                    {
                        if (n == 0) { found = m; break; }
                        if (n == 1 && fallback == null) fallback = m;
                    }
                    if (paramCount == -2)
                    {
                        if (n == 1) { found = m; break; }
                        if (n == 0 && fallback == null) fallback = m;
                    }
                }
                if (found == null && fallback != null) found = fallback;
                if (found != null) break;
            }
            s_Cache[key] = found;
            return found;
        }
    }

    // Clones GameObject trees for Instantiate: components are created anew and their serialized fields
    // (public or [SerializeField], of serializable types) copied, with references into the cloned tree
    // pointed at the clones. Engine stand-in components keep all their state.
    internal static class ObjectCloner
    {
        public static object CreateComponentInstance(Type t)
        {
            if (t.IsAbstract || !typeof(Component).IsAssignableFrom(t))
                throw new ArgumentException("Cannot add component of type " + t.FullName);
            return Activator.CreateInstance(t, true);
        }

        public static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(source.name);
            clone.m_ActiveSelf = false; // activated once the whole tree is built
            map[source] = clone;
            clone.tag = source.tag;
            clone.layer = source.layer;
            if (source.m_Transform is RectTransform) clone.m_Transform.ReplaceWithRectTransform();
            clone.m_Transform.CopyLocalFrom(source.m_Transform);
            map[source.m_Transform] = clone.m_Transform;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = (Component)CreateComponentInstance(c.GetType());
                clone.AttachComponent(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.m_Transform.m_Children)
            {
                if (child.m_GameObject.m_Destroyed) continue;
                GameObject cchild = CloneTree(child.m_GameObject, map);
                cchild.m_Transform.m_Parent = clone.m_Transform;
                clone.m_Transform.m_Children.Add(cchild.m_Transform);
            }
            clone.m_ActiveSelf = source.m_ActiveSelf;
            return clone;
        }

        public static void CopyComponentFields(Dictionary<Object, Object> map)
        {
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
            {
                if (pair.Key is Transform || pair.Key is GameObject) continue;
                Behaviour b = pair.Key as Behaviour;
                if (b != null) ((Behaviour)pair.Value).m_Enabled = b.m_Enabled;
                CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
            }
        }

        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool engineType = t.Assembly == s_EngineAssembly && IsStandInNamespace(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engineType)
                    {
                        if (f.IsInitOnly) continue;
                        if (!f.IsPublic && !HasAttribute(f, "SerializeField")) continue;
                        if (!IsSerializable(f.FieldType)) continue;
                    }
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
            }
        }

        // Types of the stand-ins (engine and plug-ins) keep all their state when cloned.
        static bool IsStandInNamespace(Type t)
        {
            return t.Namespace != null;
        }

        static bool HasAttribute(MemberInfo m, string name)
        {
            foreach (object a in m.GetCustomAttributes(false))
            {
                string n = a.GetType().Name;
                if (n == name || n == name + "Attribute") return true;
            }
            return false;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType) return false;
            if (t.Namespace == "UnityEngine") return true;
            if (t.IsInterface || t.IsAbstract) return false;
            return t.IsSerializable;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null list, array or [Serializable] class field stays null in the clone here, while
            // Unity's serializer gives the clone an empty list or array, or a new default instance
            // of the class.
            if (value == null) return null;
            Object uo = value as Object;
            if (uo != null)
            {
                Object mapped;
                return map.TryGetValue(uo, out mapped) ? mapped : uo;
            }
            Type t = value.GetType();
            // A struct is returned as it is, so Object references and arrays inside it keep
            // pointing at the original's, while Unity's Instantiate remaps references inside
            // serialized structs to the clones.
            if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType) return value;
            if (depth > 8) return value;
            Array arr = value as Array;
            if (arr != null)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object o in (IList)value) list.Add(CopyValue(o, map, depth + 1));
                return list;
            }
            if (t.Namespace != "UnityEngine" && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Uri).Assembly)
            {
                object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
                CopyFields(value, copy, t, map, depth + 1);
                return copy;
            }
            return CopyCollection(value);
        }

        // A generic collection (dictionary, set...) is copied through its copy constructor; anything
        // else is shared.
        static object CopyCollection(object value)
        {
            Type vt = value.GetType();
            if (!vt.IsGenericType || !(value is IEnumerable)) return value;
            foreach (ConstructorInfo ci in vt.GetConstructors())
            {
                ParameterInfo[] ps = ci.GetParameters();
                if (ps.Length == 1 && ps[0].ParameterType != vt && ps[0].ParameterType.IsAssignableFrom(vt))
                    return ci.Invoke(new object[] { value });
            }
            return value;
        }

        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // Copy of a non-GameObject engine object (material, mesh...): its fields are copied, and the
        // arrays and collections it holds are copied too so that the copy does not share them.
        public static object MemberwiseCopy(object original)
        {
            object copy = s_MemberwiseClone.Invoke(original, null);
            for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(original);
                    if (v == null || v is Object || v is string || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    Array arr = v as Array;
                    f.SetValue(copy, arr != null ? arr.Clone() : CopyCollection(v));
                }
            }
            return copy;
        }
    }

    #endregion
}
