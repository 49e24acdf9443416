// Stand-in for the Unity engine's object model and player loop: objects and components, the life
// cycle, coroutines, invokes, time and scenes. Unity is not rebuilt: Runtime is the part that the
// host example drives (it registers scenes and runs frames), the rest are the members that the
// game calls. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name = "New Game Object";
        public virtual string name { get { return _name; } set { _name = value; } }

        static bool Dead(Object o) { return (object)o == null || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !Dead(o); }

        public static void Destroy(Object obj, float delay = 0)
        {
            if (!Dead(obj)) Runtime.destroyQueue.Add(Tuple.Create(obj, Time.time + delay));
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
            go.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Runtime.objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                T found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            bool loading = Runtime.loading;
            Runtime.loading = true;
            GameObject clone = Clone(source, null, map);
            foreach (Object copy in map.Values)
            {
                foreach (FieldInfo f in Runtime.Fields(copy.GetType()))
                {
                    object v = f.GetValue(copy);
                    Object o = v as Object;
                    if (o != null && map.ContainsKey(o)) f.SetValue(copy, map[o]);
                    Array arr = v as Array;
                    if (arr != null && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
                    {
                        Array copied = (Array)arr.Clone();
                        for (int i = 0; i < copied.Length; i++)
                        {
                            Object e = copied.GetValue(i) as Object;
                            if (e != null && map.ContainsKey(e)) copied.SetValue(map[e], i);
                        }
                        f.SetValue(copy, copied);
                    }
                }
            }
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            Runtime.loading = loading;
            Runtime.Awaken(clone);
            return (T)map[original];
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            // The copy keeps the source's name, whereas Unity adds (Clone) to the name of the
            // instantiated root.
            GameObject go = new GameObject(source.name);
            go.activeSelf = source.activeSelf;
            map[source] = go;
            Transform t = go.transform, st = source.transform;
            map[st] = t;
            t.position = st.position;
            t.rotation = st.rotation;
            t.localScale = st.localScale;
            if (parent != null) t.SetParent(parent);
            foreach (Component c in source.components.Skip(1))
            {
                // Each component is copied field by field, private and non-serialized fields
                // included, and lists and other references stay shared with the source, whereas
                // Unity copies only serialized state; only Object fields and Object arrays are
                // remapped to the copies below.
                Component copy = (Component)c.MemberwiseClone();
                copy.gameObject = go;
                copy.awoken = copy.started = false;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.children) Clone(child.gameObject, t, map);
            return go;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;
        public bool activeSelf { get; internal set; } = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Runtime.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            // No OnEnable, OnDisable or OnDestroy is ever called in this stub, on activation,
            // deactivation or destruction, though Unity calls them.
            if (value) Runtime.Awaken(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is UI.Graphic && GetComponent<RectTransform>() == null) AddComponent<RectTransform>();
            Runtime.Awaken(this);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public static GameObject Find(string name)
        {
            // Matches the exact name only, while Unity also accepts a path with slashes.
            return Runtime.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        /// <summary>Calls the named method, public or not, on every component that has it.</summary>
        public void SendMessage(string methodName, object value)
        {
            // A component without the method is skipped silently, whereas Unity by default logs an
            // error for a message that has no receiver.
            foreach (Component c in components.ToArray())
            {
                MethodInfo m = Runtime.Method(c.GetType(), methodName);
                if (m != null) m.Invoke(c, new[] { value });
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool awoken, started;
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, List<T> found)
        {
            if (!t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t.children) Collect(child, found);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so setting it runs no callback, unlike Unity's enabled property.
        /// </summary>
        public bool enabled = true;
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal bool done;
        internal Func<bool> ready;
        internal int frame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this, frame = Runtime.frame };
            c.stack.Push(routine);
            Runtime.coroutines.Add(c);
            Runtime.Advance(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Runtime.invokes.Add(new Runtime.Invocation { owner = this, method = methodName, at = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke() { Runtime.invokes.RemoveAll(i => i.owner == (object)this); }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// A plain field that does not follow the parent: moving a parent leaves its children where
        /// they were, unlike Unity, where position is in world space and children move with their
        /// parent.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public void Rotate(float x, float y, float z) { rotation = rotation * Quaternion.Euler(x, y, z); }

        /// <summary>
        /// worldPositionStays is ignored, and no position is recomputed on reparenting.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (parent != null) parent.children.Remove(this);
            parent = p;
            if (p != null) p.children.Add(this);
        }

        /// <summary>
        /// Looks only at direct children by exact name, while Unity also resolves paths such as
        /// a/b.
        /// </summary>
        public Transform Find(string childName) { return children.FirstOrDefault(c => c.name == childName && !c.destroyed); }
        public int GetSiblingIndex() { return parent == null ? 0 : parent.children.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public enum RuntimePlatform { OSXPlayer, IPhonePlayer, Android }

    public static class Application
    {
        /// <summary>
        /// Always Android here, whatever the host.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// An unknown name sets -1, so nothing loads and nothing is reported, unlike Unity, which
        /// logs an error.
        /// </summary>
        public static void LoadLevel(string name) { Runtime.pendingScene = Runtime.scenes.FindIndex(s => s.Item1 == name); }
        public static void Quit() { Runtime.quit = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("error: " + message); }
        /// <summary>
        /// Draws and records nothing.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public class HideInInspector : Attribute { }

    /// <summary>The player loop, which the host drives: scenes by build index, and one frame a step.</summary>
    public static class Runtime
    {
        public const float FrameTime = 1 / 60f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Tuple<Object, float>> destroyQueue = new List<Tuple<Object, float>>();
        internal static readonly List<Tuple<string, Action>> scenes = new List<Tuple<string, Action>>();
        internal static int pendingScene = -1, frame;
        internal static bool loading, quit;
        static readonly Dictionary<Tuple<Type, string>, MethodInfo> _methods = new Dictionary<Tuple<Type, string>, MethodInfo>();

        internal class Invocation { public MonoBehaviour owner; public string method; public float at, rate; }

        public static bool QuitRequested { get { return quit; } }
        public static string SceneName { get; private set; }

        /// <summary>Registers a scene under the next build index; build makes its objects.</summary>
        public static void AddScene(string name, Action build) { scenes.Add(Tuple.Create(name, build)); }

        /// <summary>Loads a scene at once: every object that is not kept is destroyed.</summary>
        public static void LoadScene(int index)
        {
            pendingScene = -1;
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && !go.keep) Kill(go);
            SceneName = scenes[index].Item1;
            loading = true;
            scenes[index].Item2();
            loading = false;
            foreach (GameObject go in objects.ToArray()) Awaken(go);
        }

        /// <summary>Destroys every object and clears time, for a fresh start.</summary>
        public static void Clear()
        {
            foreach (GameObject go in objects.ToArray()) Kill(go);
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            scenes.Clear();
            quit = false;
            Time.timeScale = 1;
            Time.time = Time.realtimeSinceStartup = 0;
        }

        public static IEnumerable<Object> ActiveObjects()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components);
        }

        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        internal static MethodInfo Method(Type t, string name)
        {
            var key = Tuple.Create(t, name);
            MethodInfo m;
            if (!_methods.TryGetValue(key, out m))
            {
                for (Type b = t; m == null && b != null; b = b.BaseType)
                    m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
                _methods[key] = m;
            }
            return m;
        }

        static void Call(Component c, string name)
        {
            MethodInfo m = Method(c.GetType(), name);
            if (m != null && m.GetParameters().Length == 0) m.Invoke(c, null);
        }

        static bool Live(Component c)
        {
            Behaviour b = c as Behaviour;
            return !c.destroyed && c.gameObject.activeInHierarchy && (b == null || b.enabled);
        }

        internal static void Awaken(GameObject go)
        {
            if (loading || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c.awoken || c.destroyed) continue;
                c.awoken = true;
                Call(c, "Awake");
            }
            foreach (Transform child in go.transform.children.ToArray()) Awaken(child.gameObject);
        }

        static void Kill(GameObject go)
        {
            if (go.destroyed) return;
            go.destroyed = true;
            objects.Remove(go);
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children.ToArray()) Kill(child.gameObject);
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
        }

        static void Each(string message)
        {
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c.awoken && c.started && Live(c)) Call(c, message);
        }

        /// <summary>Runs one frame of FrameTime seconds.</summary>
        public static void Step()
        {
            frame++;
            // Real time advances by exactly FrameTime each step, not by the wall clock.
            Time.realtimeSinceStartup += FrameTime;
            Time.unscaledDeltaTime = FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;

            for (bool any = true; any; )
            {
                any = false;
                foreach (GameObject go in objects.ToArray())
                    foreach (Component c in go.components.ToArray())
                        if (c.awoken && !c.started && Live(c))
                        {
                            c.started = any = true;
                            Call(c, "Start");
                        }
            }
            // FixedUpdate runs exactly once per frame with the scaled frame time, even while
            // timeScale is 0, whereas Unity runs it on a fixed step, zero or several times a
            // frame, and not at all while timeScale is 0.
            Each("FixedUpdate");
            Physics2D.Simulate(Time.deltaTime);
            Each("Update");

            foreach (Invocation i in invokes.ToArray())
            {
                if (i.at > Time.time || !invokes.Contains(i)) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                i.at += i.rate;
                Method(i.owner.GetType(), i.method).Invoke(i.owner, null);
            }

            foreach (Coroutine c in coroutines.ToArray())
                if (c.frame != frame && (c.ready == null || c.ready())) Advance(c);
            coroutines.RemoveAll(c => c.done);

            Each("LateUpdate");
            Input.EndFrame();

            if (pendingScene >= 0) LoadScene(pendingScene);
            foreach (var d in destroyQueue.ToArray())
            {
                if (d.Item2 > Time.time) continue;
                destroyQueue.Remove(d);
                // A queued Transform destroys its whole GameObject here, while Unity refuses to
                // destroy a Transform component.
                Component c = d.Item1 as Component;
                if (c == null) Kill((GameObject)d.Item1);
                else if (c is Transform) Kill(c.gameObject);
                else { c.destroyed = true; c.gameObject.components.Remove(c); }
            }
        }

        /// <summary>Runs a coroutine until it waits: nested enumerators run to their end first.</summary>
        internal static void Advance(Coroutine c)
        {
            c.frame = frame;
            c.ready = null;
            while (!c.done)
            {
                // The coroutine stops only when it is next advanced, so an owner that is
                // deactivated and reactivated while the coroutine waits lets it go on, whereas
                // Unity stops it at deactivation.
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy || c.stack.Count == 0)
                {
                    c.done = true;
                    return;
                }
                IEnumerator top = c.stack.Peek();
                if (!top.MoveNext())
                {
                    c.stack.Pop();
                    continue;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                Coroutine other = y as Coroutine;
                WaitForSeconds scaled = y as WaitForSeconds;
                WaitForSecondsRealtime real = y as WaitForSecondsRealtime;
                if (nested != null)
                {
                    c.stack.Push(nested);
                    continue;
                }
                if (other != null)
                {
                    if (other.done) continue;
                    c.ready = () => other.done;
                }
                else if (scaled != null)
                {
                    float at = Time.time + scaled.seconds;
                    c.ready = () => Time.time >= at;
                }
                else if (real != null)
                {
                    float at = Time.realtimeSinceStartup + real.seconds;
                    c.ready = () => Time.realtimeSinceStartup >= at;
                }
                return;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) { Runtime.pendingScene = sceneBuildIndex; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.EventSystems
{
    internal static class Namespace { }
}
