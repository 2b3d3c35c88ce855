// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour): only the members the game's scripts call. Missing scene and prefab
// contents are made as blank placeholders when looked up (see Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name = "";
        internal bool destroyed;
        internal bool keepOnLoad;

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        static bool IsNull(Object o)
        {
            return (object)o == null || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return o is Object ? this == (Object)o : o == null && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        /// <summary>
        /// The delay t is ignored and the object only goes on the engine's pending list, while
        /// Unity destroys it after t seconds.
        /// </summary>
        public static void Destroy(Object o, float t = 0)
        {
            if (!IsNull(o))
            {
                Engine.pendingDestroy.Add(o);
            }
        }

        public static void DestroyImmediate(Object o)
        {
            if (!IsNull(o))
            {
                o.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o is Component ? ((Component)o).gameObject : o as GameObject;
            if (go != null)
            {
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        public static Object Instantiate(Object original)
        {
            GameObject go = original as GameObject;
            if (go != null)
            {
                GameObject copy = Engine.Copy(go, null);
                copy.name = go.name + "(Clone)";
                return copy;
            }
            // Anything that is not a GameObject, a component included, comes back as the same
            // instance, while Unity clones a component together with its GameObject.
            return original;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // The rotation is dropped and only the position is set, while Unity applies both.
            Object copy = Instantiate(original);
            if (copy is GameObject)
            {
                ((GameObject)copy).transform.position = position;
            }
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.LiveObjects().SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isAsset;
        internal List<string> description;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Engine.roots.Add(this);
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeSelfFlag; }
        }

        public bool activeInHierarchy
        {
            get { return activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            if (was != activeInHierarchy)
            {
                Engine.ActiveChanged(this, activeInHierarchy);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            return Engine.Add(this, type, false);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            Component c = components.FirstOrDefault(type.IsInstanceOfType);
            // An NGUI object draws one widget (label, sprite or texture): one that has a widget holds no other.
            bool otherWidget = typeof(UIWidget).IsAssignableFrom(type) && components.Any(x => x is UIWidget);
            // A missing component is made and added here unless the object is an asset, the type
            // is abstract or not a Component, or a widget is already present; Unity would return
            // null.
            if (c == null && !isAsset && !type.IsAbstract && typeof(Component).IsAssignableFrom(type) && !otherWidget)
            {
                c = Engine.Add(this, type, true);
            }
            return c;
        }

        public T[] GetComponents<T>()
        {
            T[] found = components.OfType<T>().ToArray();
            if (found.Length == 0 && !isAsset && !typeof(T).IsAbstract)
            {
                // Finding none makes four placeholder components, while Unity returns an empty
                // array.
                for (int i = 0; i < 4; i++)
                {
                    Engine.Add(this, typeof(T), true);
                }
                found = components.OfType<T>().ToArray();
            }
            return found;
        }

        public T GetComponentInChildren<T>()
        {
            T found = FindInChildren<T>(this);
            // The fallback goes through GetComponent, which makes a component when none is found,
            // while Unity returns null.
            return found != null ? found : GetComponent<T>();
        }

        static T FindInChildren<T>(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return default(T);
            }
            T own = go.components.OfType<T>().FirstOrDefault();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in go.transform)
            {
                T found = FindInChildren<T>(child.gameObject);
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Engine.Walk(this, g => { if (includeInactive || g.activeInHierarchy) list.AddRange(g.components.OfType<T>()); });
            return list.ToArray();
        }

        public void SendMessage(string methodName, object value = null)
        {
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToList())
            {
                Engine.Call(mb, methodName, value);
            }
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            GameObject root = Engine.LiveObjects().FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.activeSelf);
            if (root == null && parts[0].EndsWith("(Clone)"))
            {
                return null;
            }
            // Only root objects are matched by the first path part, and a missing root is made as
            // a placeholder; Unity searches the whole scene and returns null when nothing matches.
            if (root == null)
            {
                root = new GameObject(parts[0]);
            }
            Transform found = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
            return found == null ? null : found.gameObject;
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            foreach (Transform child in transform.Cast<Transform>().ToList())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component c in components.Skip(1).ToList())
            {
                c.DestroyNow();
            }
            transform.parent = null;
            Engine.roots.Remove(this);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void SendMessage(string methodName, object value = null)
        {
            gameObject.SendMessage(methodName, value);
        }

        internal override void DestroyNow()
        {
            if (destroyed || this is Transform)
            {
                return;
            }
            MonoBehaviour mb = this as MonoBehaviour;
            if (mb != null)
            {
                if (mb.awoken && gameObject.activeInHierarchy && mb.enabled)
                {
                    Engine.Call(mb, "OnDisable");
                }
                if (mb.awoken)
                {
                    Engine.Call(mb, "OnDestroy");
                }
                mb.StopAllCoroutines();
                mb.CancelInvoke();
            }
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public void SetParent(Transform value, bool worldPositionStays = true)
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            else
            {
                Engine.roots.Remove(gameObject);
            }
            // worldPositionStays is ignored: localPosition is kept, so the world position moves
            // with the new parent, while Unity by default keeps the world position.
            parentTransform = value;
            if (value != null)
            {
                value.children.Add(this);
            }
            else if (!gameObject.destroyed)
            {
                Engine.roots.Add(gameObject);
            }
        }

        public Transform root
        {
            get { return parentTransform == null ? this : parentTransform.root; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Vector3 position
        {
            // Only the parents' positions and scales count; rotation plays no part, unlike Unity's
            // transform.
            get { return parentTransform == null ? localPosition : parentTransform.position + Vector3.Scale(parentTransform.lossyScale, localPosition); }
            set { localPosition = parentTransform == null ? value : Vector3.Scale(value - parentTransform.position, Inverse(parentTransform.lossyScale)); }
        }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        static Vector3 Inverse(Vector3 v)
        {
            return new Vector3(v.x == 0 ? 0 : 1 / v.x, v.y == 0 ? 0 : 1 / v.y, v.z == 0 ? 0 : 1 / v.z);
        }

        public Quaternion rotation
        {
            get { return localRotation; }
            set { localRotation = value; }
        }

        /// <summary>Moves by a distance in world units.</summary>
        public void Translate(Vector3 translation)
        {
            position += translation;
        }

        /// <summary>
        /// Finds the child at a path; each missing part stands for what the missing scene or prefab
        /// would hold, and is made as a blank placeholder. A clone is never in a scene or prefab,
        /// only where Instantiate put it, so a missing one is not found.
        /// </summary>
        public Transform Find(string path)
        {
            Transform node = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = node.children.FirstOrDefault(c => c.name == part);
                if (next == null && part.EndsWith("(Clone)"))
                {
                    return null;
                }
                // Unity's Find returns null for a missing child instead of making one.
                if (next == null)
                {
                    GameObject go = new GameObject(part);
                    go.isAsset = gameObject.isAsset;
                    go.transform.parent = node;
                    next = go.transform;
                }
                node = next;
            }
            return node;
        }

        public Transform GetChild(int index)
        {
            // An index past the end makes numbered placeholder children until it exists, while
            // Unity throws for an out-of-range index.
            while (children.Count <= index)
            {
                GameObject go = new GameObject(name + "_" + children.Count);
                go.transform.parent = this;
            }
            return children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }

        public new string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && mb.awoken && gameObject.activeInHierarchy)
                {
                    Engine.Call(mb, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class Coroutine
    {
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object wait;
        internal int readyFrame;
        internal float readyTime;
        internal Coroutine waiter;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
                coroutines.Remove(routine);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                StopCoroutine(c);
            }
        }

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.Invocation { target = this, method = methodName, time = Time.time + time, repeat = -1 });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokes.Add(new Engine.Invocation { target = this, method = methodName, time = Time.time + time, repeat = repeatRate });
        }

        public void CancelInvoke()
        {
            Engine.invokes.RemoveAll(i => i.target == this);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.invokes.RemoveAll(i => i.target == this && i.method == methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
