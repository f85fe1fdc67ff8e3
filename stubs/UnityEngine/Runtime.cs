// Stand-in for Unity's player loop: the scene's objects, messages, frames, coroutines, invokes,
// deferred destruction and level loading. The start program and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Runtime
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<KeyValuePair<string, Action>> levels = new List<KeyValuePair<string, Action>>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();
        static int suspended;
        static int pendingLevel = -1;

        /// <summary>Where Debug.Log and script exceptions go; every line is also kept in Logs.</summary>
        public static System.IO.TextWriter Out = Console.Out;
        public static readonly List<string> Logs = new List<string>();
        public static bool quitRequested;
        public static int loadedLevel = -1;
        public static string loadedLevelName = "";

        // Phases that other parts of the stand-in fill in.
        internal static event Action BeforeFrame, PhysicsStep, RenderStep, GUIStep, EndOfFrame, OnReset, LevelLoaded;

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public float time, repeat;
        }

        public static void Print(string line)
        {
            Logs.Add(line);
            Out.WriteLine(line);
        }

        internal static void PrintException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            // Only the first non-empty line of the stack trace is printed, whereas Unity's console
            // keeps the whole trace.
            string where = (e.StackTrace ?? "").Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? "";
            Print(e.GetType().Name + ": " + e.Message + (where.Length > 0 ? "\n  " + where : ""));
        }

        // ---- levels ----
        public static void RegisterLevel(string name, Action build) { levels.Add(new KeyValuePair<string, Action>(name, build)); }
        public static int levelCount { get { return levels.Count; } }
        internal static void RequestLevel(int index)
        {
            if (index >= 0 && index < levels.Count) pendingLevel = index;
            else Debug.LogError("Level " + index + " couldn't be loaded");
        }
        internal static void RequestLevel(string name)
        {
            int index = levels.FindIndex(l => l.Key == name);
            if (index < 0) Debug.LogError("Level '" + name + "' couldn't be loaded");
            else pendingLevel = index;
        }

        public static void LoadLevelNow(int index)
        {
            pendingLevel = -1;
            foreach (GameObject go in sceneObjects.ToList())
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroy) DestroyNow(go);
            loadedLevel = index;
            loadedLevelName = levels[index].Key;
            Time.timeSinceLevelLoad = 0f;
            suspended++;
            try { levels[index].Value(); }
            finally { suspended--; }
            foreach (GameObject go in sceneObjects.ToList())
                if (go.transform.parent == null) Refresh(go);
            // What the new scene's Awake destroyed is gone before its first frame.
            RunDestroys();
            LevelLoaded?.Invoke();
        }

        /// <summary>Builds objects without waking them, as a scene file would; they wake at the end.</summary>
        public static void Build(Action build)
        {
            var before = new HashSet<GameObject>(sceneObjects);
            suspended++;
            try { build(); }
            finally { suspended--; }
            foreach (GameObject go in sceneObjects.ToList())
                if (!before.Contains(go) && go.transform.parent == null) Refresh(go);
        }

        /// <summary>Takes an object out of the scene to serve as a prefab asset.</summary>
        public static GameObject MakeAsset(GameObject go)
        {
            go.transform.parent = null;
            go.isAsset = true;
            foreach (GameObject g in Subtree(go)) sceneObjects.Remove(g);
            return go;
        }

        /// <summary>Destroys everything, persistent objects included, and clears every queue.</summary>
        public static void Reset()
        {
            foreach (GameObject go in sceneObjects.ToList())
                if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            sceneObjects.Clear();
            coroutines.Clear(); invokes.Clear(); destroys.Clear(); Logs.Clear();
            pendingLevel = -1; loadedLevel = -1; loadedLevelName = ""; quitRequested = false;
            Time.Reset();
            OnReset?.Invoke();
        }

        // ---- the frame ----
        public static void Frames(int count) { for (int i = 0; i < count && !quitRequested; i++) Frame(); }

        public static void Frame()
        {
            BeforeFrame?.Invoke();
            Time.Advance();
            foreach (MonoBehaviour b in LiveBehaviours().Where(b => !b.started))
            {
                if (!b.live || b.started) continue;
                b.started = true;
                Call(b, "Start");
            }
            Safe(PhysicsStep);
            foreach (MonoBehaviour b in LiveBehaviours()) if (b.live && b.started) Call(b, "Update");
            RunCoroutines();
            RunInvokes();
            foreach (MonoBehaviour b in LiveBehaviours()) if (b.live && b.started) Call(b, "LateUpdate");
            Safe(RenderStep);
            Safe(GUIStep);
            RunDestroys();
            Safe(EndOfFrame);
            if (pendingLevel >= 0) LoadLevelNow(pendingLevel);
        }

        static void RunDestroys()
        {
            foreach (var d in destroys.ToList())
                if (d.Value <= Time.time + 1e-5f)
                {
                    destroys.Remove(d);
                    if (d.Key) DestroyNow(d.Key);
                }
        }

        static void Safe(Action phase)
        {
            try { phase?.Invoke(); }
            catch (Exception e) { PrintException(e); }
        }

        public static List<GameObject> LiveObjects()
        {
            return sceneObjects.Where(g => !g.destroyed).ToList();
        }

        internal static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in sceneObjects.ToList())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is MonoBehaviour b && b.live && !b.destroyed) list.Add(b);
            return list;
        }

        // ---- activation ----
        internal static void Register(GameObject go) { sceneObjects.Add(go); }

        internal static void ComponentAdded(Component c)
        {
            if (suspended == 0 && !c.gameObject.isAsset) Refresh(c.gameObject, false);
        }

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
                foreach (GameObject g in Subtree(child.gameObject)) yield return g;
        }

        /// <summary>Brings Awake, OnEnable and OnDisable in line with the objects' activity.</summary>
        public static void Refresh(GameObject root) { Refresh(root, true); }
        static void Refresh(GameObject root, bool deep)
        {
            if (suspended > 0) return;
            foreach (GameObject go in deep ? Subtree(root).ToList() : new List<GameObject> { root })
            {
                foreach (Component c in go.components.ToList())
                {
                    if (c.destroyed || go.destroyed) continue;
                    if (go.activeInHierarchy && !c.awoken)
                    {
                        c.awoken = true;
                        if (c is MonoBehaviour) Call(c, "Awake");
                    }
                    SetLive(c);
                }
            }
        }

        static void SetLive(Component c)
        {
            if (c.destroyed || !c.awoken) return;
            bool should = c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);
            if (should == c.live) return;
            c.live = should;
            if (c is MonoBehaviour)
            {
                if (should) Call(c, "OnEnable");
                else
                {
                    Call(c, "OnDisable");
                    if (!c.gameObject.activeInHierarchy) StopCoroutines((MonoBehaviour)c, x => true);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b) { if (suspended == 0) SetLive(b); }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float time) { destroys.Add(new KeyValuePair<Object, float>(obj, time)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                List<GameObject> tree = Subtree(go).Reverse().ToList();
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToList()) DestroyComponent(c, false);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components) c.destroyed = true;
                    g.destroyed = true;
                    sceneObjects.Remove(g);
                }
                if (go.transform._parent != null) go.transform._parent.children.Remove(go.transform);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c, true);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool mark)
        {
            if (c.destroyed) return;
            if (c.live)
            {
                c.live = false;
                if (c is MonoBehaviour) Call(c, "OnDisable");
            }
            if (c is MonoBehaviour mb)
            {
                if (c.awoken && !c.destroying) { c.destroying = true; Call(c, "OnDestroy"); }
                StopCoroutines(mb, x => true);
                invokes.RemoveAll(i => i.owner == mb);
            }
            c.destroyed = mark;
        }

        // ---- messages ----
        static MethodInfo[] Methods(Type type, string name)
        {
            string key = type.FullName + "." + name;
            if (methodCache.TryGetValue(key, out MethodInfo[] found)) return found;
            found = new MethodInfo[0];
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                MethodInfo[] ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name).ToArray();
                if (ms.Length > 0) { found = ms; break; }
            }
            methodCache[key] = found;
            return found;
        }

        static MethodInfo Pick(MethodInfo[] ms, object[] args)
        {
            foreach (MethodInfo m in ms)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length != args.Length) continue;
                bool ok = true;
                for (int i = 0; i < ps.Length; i++)
                    if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i])) ok = false;
                if (ok) return m;
            }
            return ms.FirstOrDefault(m => m.GetParameters().Length == 0);
        }

        public static bool HasMethod(object target, string name) { return Methods(target.GetType(), name).Length > 0; }

        /// <summary>Calls a script method by name at any visibility, printing what it throws.</summary>
        internal static object Invoke(object target, string name, object[] args)
        {
            MethodInfo m = Pick(Methods(target.GetType(), name), args);
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
            catch (Exception e) { PrintException(e); return null; }
        }

        internal static bool Call(Component c, string name, params object[] args)
        {
            if (Methods(c.GetType(), name).Length == 0) return false;
            Invoke(c, name, args);
            return true;
        }

        /// <summary>Sends a message to every script of an active object.</summary>
        internal static bool Send(GameObject go, string name, object[] args, bool onlyEnabled)
        {
            if (go == null || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (Component c in go.components.ToList())
                if (c is MonoBehaviour b && !b.destroyed && (!onlyEnabled || b.enabled))
                    any |= Call(b, name, args);
            return any;
        }

        /// <summary>Sends a message to every script of every active object in the scene.</summary>
        internal static void SendAll(string name, params object[] args)
        {
            foreach (GameObject go in LiveObjects()) Send(go, name, args, false);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            var co = new Coroutine { routine = routine, owner = owner, methodName = name };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext()) { co.done = true; return; }
                object current = co.routine.Current;
                // WaitForSeconds counts from Time.time at the yield, and a yielded IEnumerator
                // runs as a nested coroutine that this one waits on. A yielded value of any other
                // type waits until the next frame's coroutine pass. Coroutines run only once per
                // frame, after Update, so nothing here resumes later in the same frame as Unity's
                // WaitForEndOfFrame does.
                if (current is WaitForSeconds w) co.waitingFor = Time.time + w.seconds;
                else if (current is IEnumerator nested) co.waitingFor = StartCoroutine(co.owner, nested, null);
                else co.waitingFor = current is Coroutine ? current : (object)(Time.frameCount + 1);
            }
            catch (Exception e)
            {
                PrintException(e);
                co.done = true;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done || !co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
                bool ready = co.waitingFor is float at ? Time.time + 1e-5f >= at
                    : co.waitingFor is int frame ? Time.frameCount >= frame
                    : co.waitingFor is Coroutine other ? other.done : true;
                if (ready) Step(co);
                if (co.done) coroutines.Remove(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == owner && which(c)).ToList())
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        // ---- invokes ----
        internal static void AddInvoke(MonoBehaviour owner, string name, float delay, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, name = name, time = Time.time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            invokes.RemoveAll(i => i.owner == owner && (name == null || i.name == name));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.ToList())
            {
                if (!invokes.Contains(i)) continue;
                if (!i.owner) { invokes.Remove(i); continue; }
                if (Time.time + 1e-5f < i.time || !i.owner.gameObject.activeInHierarchy) continue;
                if (i.repeat > 0f) i.time += i.repeat; else invokes.Remove(i);
                Call(i.owner, i.name);
            }
        }
    }
}
