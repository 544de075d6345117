// Stand-in for the game engine (UnityEngine): the frame loop and scene list that the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// The engine's main loop, driven by the host (there is no engine of its own here).
    /// RunFrame() runs one frame in the engine's order:
    ///   1. Time.frameCount advances, and the clock by FrameTime;
    ///   2. Start on every behaviour of an active object that has not started;
    ///   3. Update on every active started behaviour (tree order: roots, then children depth-first);
    ///   4. one step of each running coroutine (yield null, AsyncOperation);
    ///   5. LateUpdate;
    ///   6. canvas rebuild: OnPopulateMesh on every dirty active Graphic;
    ///   7. audio: AudioOutput pulls FrameTime seconds in 1024-frame blocks;
    ///   8. the frame's key and mouse "down" states and the scroll delta are cleared.
    /// LoadScene(build) stands in for loading a scene file: while build runs, Awake waits,
    /// and each component added gets its null serialized fields (public or [SerializeField]:
    /// string, array, List, UnityEvent) filled as the engine's deserializer would; then the
    /// waiting behaviours get Awake in order.
    /// Objects given to Destroy go at the end of each phase. Awake runs at once when a
    /// MonoBehaviour is added to an active object, when an inactive one becomes active, and on
    /// Instantiate; OnDisable when an active one becomes inactive. An exception thrown by a
    /// message is written to Log and the loop goes on.
    /// </summary>
    public static class Engine
    {
        /// <summary>Where Debug.Log and exceptions of messages go (the console by default).</summary>
        public static TextWriter Log = Console.Out;

        /// <summary>Seconds of game time per frame.</summary>
        public static float FrameTime = 1f / 60f;

        /// <summary>Set by Application.Quit(); the host ends its loop when it sees it.</summary>
        public static bool QuitRequested;

        private static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> loadQueue = new List<MonoBehaviour>();
        private static bool loading;
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Type[] noArgs = new Type[0];
        private static readonly Type[] filterArgs = { typeof(float[]), typeof(int) };

        /// <summary>The root objects of the scene, in order.</summary>
        public static IReadOnlyList<GameObject> Roots => roots;

        internal static void AddRoot(GameObject go)
        {
            if (!roots.Contains(go))
            {
                roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            roots.Remove(go);
        }

        /// <summary>
        /// An object (active or not) by '/'-separated names from a root, or null; "name#N" picks
        /// the N-th (from 0) of several siblings with that name.
        /// </summary>
        public static GameObject Find(string path)
        {
            GameObject current = null;
            foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int hash = part.LastIndexOf('#');
                int n = 0;
                string name = part;
                if (hash > 0 && int.TryParse(part.Substring(hash + 1), out n))
                {
                    name = part.Substring(0, hash);
                }
                IEnumerable<GameObject> candidates = current == null ? roots : ChildrenOf(current);
                current = null;
                foreach (GameObject go in candidates)
                {
                    if (go.name == name && !go.m_Destroyed && n-- == 0)
                    {
                        current = go;
                        break;
                    }
                }
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        private static IEnumerable<GameObject> ChildrenOf(GameObject go)
        {
            foreach (Transform child in go.transform)
            {
                yield return child.gameObject;
            }
        }

        /// <summary>The '/'-separated path of an object from its root.</summary>
        public static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent)
            {
                path = t.gameObject.name + "/" + path;
            }
            return path;
        }

        /// <summary>Every object that is active in the hierarchy, in tree order.</summary>
        public static List<GameObject> ActiveObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject root in roots.ToArray())
            {
                CollectActive(root, list);
            }
            return list;
        }

        private static void CollectActive(GameObject go, List<GameObject> list)
        {
            if (go.m_Destroyed || !go.m_ActiveSelf)
            {
                return;
            }
            list.Add(go);
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                CollectActive(child.gameObject, list);
            }
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in ActiveObjects())
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        list.Add(mb);
                    }
                }
            }
            return list;
        }

        private static bool Runs(MonoBehaviour mb)
        {
            return !mb.m_Destroyed && mb.gameObject.activeInHierarchy;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++)
            {
                RunFrame();
            }
        }

        public static void RunFrame()
        {
            Time.BeginFrame(FrameTime);

            foreach (MonoBehaviour mb in ActiveBehaviours())
            {
                if (Runs(mb) && mb.m_Awoken && !mb.m_Started)
                {
                    mb.m_Started = true;
                    Send(mb, "Start");
                }
            }

            SendToStarted("Update");
            StepCoroutines();
            FlushDestroyed();

            SendToStarted("LateUpdate");
            FlushDestroyed();

            RebuildCanvas();
            AudioOutput.Advance(FrameTime);
            FlushDestroyed();
            Input.EndFrame();
        }

        private static void SendToStarted(string message)
        {
            foreach (MonoBehaviour mb in ActiveBehaviours())
            {
                if (Runs(mb) && mb.m_Started)
                {
                    Send(mb, message);
                }
            }
        }

        /// <summary>
        /// Runs build as a scene load: Awake of what it creates runs after it returns (or
        /// throws), and components added meanwhile get their serialized fields filled.
        /// </summary>
        public static void LoadScene(Action build)
        {
            loading = true;
            try
            {
                build();
            }
            finally
            {
                loading = false;
                MonoBehaviour[] queued = loadQueue.ToArray();
                loadQueue.Clear();
                foreach (MonoBehaviour mb in queued)
                {
                    Activate(mb);
                }
            }
        }

        /// <summary>During LoadScene: null serialized fields of string, array, List and UnityEvent types get empty values.</summary>
        internal static void Deserialized(Component component)
        {
            if (!loading)
            {
                return;
            }
            for (Type t = component.GetType(); t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || field.IsLiteral || field.GetValue(component) != null)
                    {
                        continue;
                    }
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
                    {
                        continue;
                    }
                    Type ft = field.FieldType;
                    if (ft == typeof(string))
                    {
                        field.SetValue(component, "");
                    }
                    else if (ft.IsArray && ft.GetArrayRank() == 1)
                    {
                        field.SetValue(component, Array.CreateInstance(ft.GetElementType(), 0));
                    }
                    else if ((ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) || (typeof(Events.UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract))
                    {
                        field.SetValue(component, Activator.CreateInstance(ft, true));
                    }
                }
            }
        }

        /// <summary>Calls OnPopulateMesh on every dirty Graphic that is active.</summary>
        private static void RebuildCanvas()
        {
            foreach (MonoBehaviour mb in ActiveBehaviours())
            {
                if (mb is Graphic graphic && graphic.isActiveAndEnabled && graphic.m_Dirty)
                {
                    try
                    {
                        graphic.Rebuild();
                    }
                    catch (Exception e)
                    {
                        ReportException(e);
                    }
                }
            }
        }

        /// <summary>Sends OnApplicationQuit to every behaviour of an active object.</summary>
        public static void SendApplicationQuit()
        {
            foreach (MonoBehaviour mb in ActiveBehaviours())
            {
                Send(mb, "OnApplicationQuit");
            }
        }

        /// <summary>Destroys the whole scene (OnDisable sent) and clears the loop's state.</summary>
        public static void Reset()
        {
            foreach (GameObject root in roots.ToArray())
            {
                DoDestroy(root);
            }
            roots.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            loadQueue.Clear();
            QuitRequested = false;
            Input.Reset();
            AudioOutput.Clear();
        }

        public static void ReportException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            StringBuilder sb = new StringBuilder(e.GetType().Name + ": " + e.Message);
            foreach (string frame in (e.StackTrace ?? "").Split('\n'))
            {
                if (frame.Trim().Length > 0 && !frame.Contains("System.Reflection.") && !frame.Contains("(wrapper "))
                {
                    sb.Append('\n').Append(frame.TrimEnd('\r'));
                }
            }
            lock (Log)
            {
                Log.WriteLine(sb.ToString());
            }
        }

        // ---- messages ----

        private static MethodInfo FindMessage(Type type, string name, Type[] args)
        {
            (Type, string) key = (type, name);
            lock (messages)
            {
                if (messages.TryGetValue(key, out MethodInfo cached))
                {
                    return cached;
                }
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
                    if (found != null)
                    {
                        break;
                    }
                }
                messages[key] = found;
                return found;
            }
        }

        /// <summary>Calls the message on the behaviour if its class declares it; exceptions are reported.</summary>
        public static object Send(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo method = FindMessage(mb.GetType(), name, name == "OnAudioFilterRead" ? filterArgs : noArgs);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(mb, args.Length == 0 ? null : args);
            }
            catch (Exception e)
            {
                ReportException(e);
                return null;
            }
        }

        // ---- activation ----

        /// <summary>Awake (the first time) for a behaviour of an active object; its Graphic is marked dirty.</summary>
        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (loading)
            {
                if (!loadQueue.Contains(mb))
                {
                    loadQueue.Add(mb);
                }
                return;
            }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, "Awake");
            }
            if (!mb.m_EnableSent && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_EnableSent = true;
                (mb as Graphic)?.SetVerticesDirty();
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (mb.m_EnableSent)
            {
                mb.m_EnableSent = false;
                Send(mb, "OnDisable");
            }
            StopCoroutines(mb);
        }

        /// <summary>go's activeInHierarchy changed: messages for it and for its children that are active themselves.</summary>
        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    if (active)
                    {
                        Activate(mb);
                    }
                    else
                    {
                        Deactivate(mb);
                    }
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (child.gameObject.m_ActiveSelf)
                {
                    HierarchyActiveChanged(child.gameObject, active);
                }
            }
        }

        // ---- destruction ----

        internal static void Destroy(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed)
            {
                return;
            }
            if (!obj.m_DestroyPending)
            {
                obj.m_DestroyPending = true;
                pendingDestroy.Add(obj);
            }
        }

        /// <summary>Destroys what Destroy was given since the last flush.</summary>
        public static void FlushDestroyed()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    DoDestroy(obj);
                }
            }
        }

        private static void DoDestroy(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    HierarchyActiveChanged(go, false);
                }
                Transform parent = go.transform.m_Parent;
                if (parent != null)
                {
                    parent.m_Children.Remove(go.transform);
                    go.transform.m_Parent = null;
                }
                else
                {
                    roots.Remove(go);
                }
                MarkDestroyed(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Deactivate(mb);
                }
                c.gameObject?.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
            }
            foreach (Transform child in go.transform.m_Children)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.m_Owner == (object)owner)
                {
                    co.m_Done = true;
                }
            }
        }

        private static void StepCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.m_Done || co.m_LastStepFrame == Time.frameCount)
                {
                    continue;
                }
                if (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.activeInHierarchy)
                {
                    co.m_Done = true;
                    continue;
                }
                if (co.m_WaitUntil != null && !co.m_WaitUntil())
                {
                    continue;
                }
                Step(co);
            }
            coroutines.RemoveAll(co => co.m_Done);
        }

        private static void Step(Coroutine co)
        {
            co.m_LastStepFrame = Time.frameCount;
            co.m_WaitUntil = null;
            bool more;
            try
            {
                more = co.m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                ReportException(e);
                co.m_Done = true;
                return;
            }
            if (!more)
            {
                co.m_Done = true;
            }
            else if (co.m_Routine.Current is AsyncOperation operation)
            {
                co.m_WaitUntil = () => operation.isDone;
            }
        }
    }
}
