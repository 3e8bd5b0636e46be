// Stand-in for the Unity engine: the frame loop the host drives, lifecycle calls, coroutines, copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>
        /// Each Frame moves time forward by exactly this many seconds, unlike Unity, where the step
        /// depends on the real time the frame took.
        /// </summary>
        public static float FrameStep = 0.05f;
        public static event Action OnReset;
        // Exceptions thrown by game code that the engine caught and logged, as Unity does.
        public static readonly List<Exception> Errors = new List<Exception>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Animator> animators = new List<Animator>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static int suspend;

        internal sealed class Invocation { public MonoBehaviour owner; public string name; public double time; public float rate; }

        /// <summary>
        /// Frame makes no physics step and calls no FixedUpdate, OnGUI or collision messages,
        /// unlike Unity's frame.
        /// </summary>
        public static void Frame()
        {
            Time.Advance(FrameStep);
            Input.NewFrame();
            SceneManager.LoadPending();
            foreach (var b in behaviours.ToArray())
            {
                if (!b.live || b.started || b.destroyed || Doomed(b)) continue;
                b.started = true;
                if (Call(b, Method(b.GetType(), "Start"), null) is IEnumerator e && b.live) b.StartCoroutine(e);
            }
            Each("Update");
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || i.time > Time.now + 1e-6) continue;
                if (i.rate > 0) i.time += i.rate; else invokes.Remove(i);
                var m = Method(i.owner.GetType(), i.name);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
                else Call(i.owner, m, null);
            }
            Coroutine.ResumeAll(false);
            foreach (var a in animators.ToArray()) if (a.live && !a.destroyed) a.Tick(Time.deltaTime);
            Each("LateUpdate");
            Predicate<KeyValuePair<Object, double>> due = d => d.Value <= Time.now + 1e-6;
            var dying = destroys.FindAll(due);
            destroys.RemoveAll(due);
            foreach (var d in dying) DestroyNow(d.Key);
            Coroutine.ResumeAll(true);
        }

        public static void Run(float seconds)
        {
            for (int n = (int)Math.Ceiling(seconds / FrameStep - 1e-4); n > 0; n--) Frame();
        }

        // Forgets every object (with no callbacks), scene, resource and input; preferences are read again from their file.
        public static void Reset()
        {
            foreach (var go in objects)
            {
                go.destroyed = true;
                foreach (var c in go.comps) c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); animators.Clear(); coroutines.Clear();
            invokes.Clear(); destroys.Clear(); resources.Clear(); Errors.Clear();
            suspend = 0;
            SceneManager.Clear();
            PlayerPrefs.Reset();
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Social.Active = null;
            OnReset?.Invoke();
        }

        // Resources.Load finds it; a GameObject becomes a prefab (see Prefab).
        public static void RegisterResource(string path, Object asset)
        {
            resources[path] = asset;
            if (asset is GameObject go)
            {
                go = go.transform.root.go;
                bool was = go.activeInHierarchy;
                go.asset = true;
                go.m_Active = true;
                if (was) SyncTree(go);
            }
        }

        // A prefab root: it and the objects put under it never run (no Awake, Update, finds or
        // scene unloads); Instantiate gives live copies.
        public static GameObject Prefab(string name) => new GameObject(name) { asset = true };

        static bool Doomed(Component c)
        {
            if (c.doomed) return true;
            for (var t = c.go.transform; t != null; t = t.parentT) if (t.go.doomed) return true;
            return false;
        }

        static void Each(string name)
        {
            foreach (var b in behaviours.ToArray())
                if (b.live && b.started && !b.destroyed) Call(b, Method(b.GetType(), name), null);
        }

        internal static void SyncTree(GameObject go)
        {
            foreach (var c in go.comps.ToArray()) if (c is Behaviour b) Sync(b);
            foreach (var ch in go.transform.children.ToArray()) SyncTree(ch.go);
        }

        // Brings a component's Awake/OnEnable/OnDisable up to its object's state.
        internal static void Sync(Behaviour b)
        {
            if (suspend > 0 || b.destroyed) return;
            var mb = b as MonoBehaviour;
            if (mb != null && !mb.awoken && b.go.activeInHierarchy)
            {
                mb.awoken = true;
                Call(mb, Method(mb.GetType(), "Awake"), null);
                if (b.destroyed) return;
            }
            bool want = b.go.activeInHierarchy && b.m_Enabled;
            if (want != b.live)
            {
                b.live = want;
                if (mb != null) Call(mb, Method(mb.GetType(), want ? "OnEnable" : "OnDisable"), null);
            }
            if (mb != null && !b.go.activeInHierarchy) mb.StopAllCoroutines();
        }

        internal static void AwakeOnce(ScriptableObject o)
        {
            if (o.awoken) return;
            o.awoken = true;
            Call(o, Method(o.GetType(), "Awake"), null);
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogException(e);
        }

        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, All, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }

        internal static MethodInfo Receiver(Type type, string name, object value)
        {
            MethodInfo none = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(All))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0) none = none ?? m;
                    else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
                }
            return none;
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            if (o is GameObject go)
            {
                go.transform.parentT?.children.Remove(go.transform);
                Teardown(go);
            }
            else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
            else if (o is Component c)
            {
                Teardown(c);
                c.go.comps.Remove(c);
            }
            else o.destroyed = true;
        }

        internal static void Teardown(GameObject go)
        {
            foreach (var c in go.comps.ToArray()) Teardown(c);
            foreach (var ch in go.transform.children.ToArray()) Teardown(ch.go);
            go.destroyed = true;
            objects.Remove(go);
        }

        static void Teardown(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b && b.live)
            {
                b.live = false;
                if (c is MonoBehaviour) Call(c, Method(c.GetType(), "OnDisable"), null);
            }
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                if (mb.awoken) Call(mb, Method(mb.GetType(), "OnDestroy"), null);
                behaviours.Remove(mb);
            }
            if (c is Animator a) animators.Remove(a);
            c.destroyed = true;
        }

        // Instantiate: copies the object's tree; references into the tree point to the copies.
        internal static Object Clone(Object original, Transform parent, bool worldStays, bool posed, Vector3 pos, Quaternion rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.go;
            if (src == null)
            {
                var o = original.CloneSelf();
                if (o is ScriptableObject so) { so.awoken = false; AwakeOnce(so); }
                return o;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject root;
            suspend++;
            try
            {
                root = CopyTree(src, map, pairs);
                foreach (var (s, d) in pairs) CopyFields(s, d, map, 0);
                foreach (var (s, d) in pairs) if (d is Animator a) a.CopyBehaviours((Animator)s, map);
                root.m_Name = src.m_Name + "(Clone)";
                Transform t = root.transform, st = src.transform;
                if (parent != null)
                {
                    t.SetParent(parent, false);
                    if (worldStays) { t.position = st.position; t.rotation = st.rotation; }
                }
                else if (!posed) { t.lpos = st.position; t.lrot = st.rotation; }
                if (posed) { t.position = pos; t.rotation = rot; }
            }
            finally { suspend--; }
            SyncTree(root);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject s, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(s.m_Name) { layer = s.layer, tag = s.tag, m_Active = s.m_Active };
            map[s] = g;
            map[s.transform] = g.transform;
            pairs.Add((s.transform, g.transform));
            foreach (var c in s.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var ch in s.transform.children)
            {
                var cg = CopyTree(ch.go, map, pairs);
                cg.transform.parentT = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        // Copies what Unity serializes: public or [SerializeField] fields of serializable types.
        internal static void CopyFields(object s, object d, Dictionary<object, object> map, int depth)
        {
            for (var t = s.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(All))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Copyable(f.FieldType))
                        f.SetValue(d, Copy(f.GetValue(s), map, depth));
        }

        internal static object New(Type t) => t.GetConstructor(All & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static bool Copyable(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Copyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0]);
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            switch (v)
            {
                // A null field stays null in the copy even when its type is a [Serializable]
                // class, whereas Unity's serializer would give such a field a new instance.
                case null: return null;
                case string _: return v;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth), i);
                    return na;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(Copy(x, map, depth));
                    return nl;
            }
            if (v.GetType().IsValueType) return v;
            if (depth >= 10) return null;
            var n = New(v.GetType());
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        double until = -1;
        bool endOfFrame;
        Coroutine waitFor;
        AsyncOperation op;
        int frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            Host.coroutines.Remove(this);
        }

        // A routine waiting for this one goes on at once, as in Unity.
        void Finish()
        {
            Stop();
            foreach (var c in Host.coroutines.ToArray())
                if (c.waitFor == this && !c.done) c.Step();
        }

        internal static void ResumeAll(bool atEndOfFrame)
        {
            foreach (var c in Host.coroutines.ToArray())
                if (!c.done && (atEndOfFrame ? c.endOfFrame : c.Ready())) c.Step();
        }

        bool Ready() => !endOfFrame && frame != Time.frameCount && (until < 0 || Time.now + 1e-6 >= until)
            && (waitFor == null || waitFor.done) && (op == null || op.isDone);

        // Runs the routine to its next yield; nested routines run inside it.
        internal void Step()
        {
            until = -1; endOfFrame = false; waitFor = null; op = null; frame = Time.frameCount;
            for (int guard = 0; !done && guard < 100000; guard++)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Host.Report(e); Stop(); return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) Finish();
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w: until = Time.now + w.seconds; return;
                    case WaitForEndOfFrame _: endOfFrame = true; return;
                    case Coroutine c: if (c.done) continue; waitFor = c; return;
                    case AsyncOperation a: if (a.isDone) continue; op = a; return;
                    case IEnumerator e: stack.Push(e); continue;
                    default: return;
                }
            }
        }
    }
}
