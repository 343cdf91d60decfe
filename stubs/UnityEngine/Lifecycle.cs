// Stand-in for Unity's player loop: lifecycle callbacks by reflection, activation, deferred destroy and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Engine
    {
        internal static List<GameObject> roots = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static bool loading;
        internal static readonly List<Exception> errors = new List<Exception>();

        internal static bool IsEngineType(Type t) => t.Assembly == typeof(Engine).Assembly;

        // live scene objects, active only unless asked, in hierarchy order
        internal static List<GameObject> Live(bool all = false)
        {
            var l = new List<GameObject>();
            foreach (var r in roots.ToList()) Add(r, l, all);
            return l;
        }
        internal static List<GameObject> Tree(GameObject g) { var l = new List<GameObject>(); Add(g, l, true); return l; }
        static void Add(GameObject g, List<GameObject> l, bool all)
        {
            if (g.dead || !all && !g.self) return;
            l.Add(g);
            foreach (var c in g.rt.children) Add(c.gameObject, l, all);
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        // a method of that name with no parameter (argc 0) or one parameter (argc 1), private ones and base classes' too
        internal static MethodInfo Find(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out var m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(F).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc);
            return methods[(type, name, argc)] = m;
        }
        // SendMessage / StartCoroutine(string): the one-parameter form when the argument fits it, else the bare one
        internal static MethodInfo Method(Type type, string name, object arg)
        {
            MethodInfo m0 = Find(type, name, 0), m1 = Find(type, name, 1);
            Type p = m1?.GetParameters()[0].ParameterType;
            if (m1 != null && arg != null && p.IsInstanceOfType(arg)) return m1;
            return m0 ?? (m1 != null && arg == null && !p.IsValueType ? m1 : null);
        }
        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (Exception e) { Report(e); return null; }
        }
        internal static object Call(MonoBehaviour c, string name, params object[] args)
        {
            var m = Find(c.GetType(), name, args.Length);
            return m == null ? null : Invoke(c, m, args.Length == 0 ? null : args);
        }
        internal static void Report(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            errors.Add(e);
            Console.Error.WriteLine("[exception] " + e);
        }

        // Awake once, then OnEnable when enabled
        internal static void Wake(MonoBehaviour m)
        {
            if (m.dead || !m.go.activeInHierarchy) return;
            if (!m.awoken) { m.awoken = true; Call(m, "Awake"); }
            if (m.enabledFlag && !m.on && !m.dead && m.go.activeInHierarchy) { m.on = true; Call(m, "OnEnable"); }
        }
        internal static void Activate(GameObject g)
        {
            if (g.dead || !g.activeInHierarchy) return;
            foreach (var m in g.comps.OfType<MonoBehaviour>().ToList()) Wake(m);
            foreach (var c in g.rt.children.ToList()) Activate(c.gameObject);
        }
        internal static void Deactivate(GameObject g)
        {
            foreach (var m in g.comps.OfType<MonoBehaviour>().ToList())
            {
                m.StopAllCoroutines();
                if (m.on) { m.on = false; Call(m, "OnDisable"); }
            }
            foreach (var c in g.rt.children.ToList()) if (c.gameObject.self) Deactivate(c.gameObject);
        }

        // Destroy: OnDisable, then OnDestroy, on the object and all its children
        internal static void Kill(Object o)
        {
            if (o.dead) return;
            if (o is GameObject g)
            {
                Deactivate(g);
                foreach (var x in Tree(g))
                {
                    foreach (var c in x.comps.ToList()) { if (c is MonoBehaviour m && m.awoken) Call(m, "OnDestroy"); c.dead = true; }
                    x.dead = true;
                }
                var t = g.rt;
                if (t.parent != null) t.parent.children.Remove(t); else roots.Remove(g);
            }
            else if (o is Component c)
            {
                if (c is Transform) return;
                if (c is MonoBehaviour m)
                {
                    m.StopAllCoroutines();
                    if (m.on) { m.on = false; Call(m, "OnDisable"); }
                    if (m.awoken) Call(m, "OnDestroy");
                }
                c.go.comps.Remove(c); c.dead = true;
            }
            else o.dead = true;
        }
        internal static void FlushDestroys()
        {
            while (destroyQueue.Count > 0) { var l = destroyQueue.ToList(); destroyQueue.Clear(); foreach (var o in l) Kill(o); }
        }

        // one pass of a per-frame callback over the live, enabled behaviours (Start first when due)
        internal static void Pass(string name)
        {
            behaviours.RemoveAll(b => b.dead);
            foreach (var m in behaviours.ToList())
            {
                if (m.dead || !m.on) continue;
                if (!m.started) { m.started = true; if (Call(m, "Start") is IEnumerator e) m.StartCoroutine(e); }
                if (name != null && !m.dead && m.on) Call(m, name);
            }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float s) { seconds = s; } }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    /// <summary>
    /// Always done in this stub, so yielding one resumes on the next frame after Update, whereas
    /// Unity reports false and holds the coroutine until the operation completes.
    /// </summary>
    public class AsyncOperation : YieldInstruction { public bool isDone => true; }

    public sealed class Coroutine : YieldInstruction
    {
        internal static List<Coroutine> all = new List<Coroutine>();
        internal MonoBehaviour owner; internal IEnumerator e; internal string method; internal bool done;
        object wait; int frame; float until;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator e, string method)
        {
            if (e == null) return null;
            if (!owner.go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!"); return null; }
            var c = new Coroutine { owner = owner, e = e, method = method };
            all.Add(c); c.Step();
            return c;
        }
        void Step()
        {
            try { if (!e.MoveNext()) { done = true; return; } }
            catch (Exception x) { Engine.Report(x); done = true; return; }
            wait = e.Current; frame = Time.frameCount;
            if (wait is WaitForSeconds w) until = Time.time + w.seconds;
            else if (wait is IEnumerator n) wait = Start(owner, n, null);
        }
        bool Ready(int phase) => Time.frameCount > frame && wait switch
        {
            WaitForFixedUpdate _ => phase == 0,
            WaitForSeconds _ => phase == 1 && Time.time >= until - 1e-4f,
            Coroutine c => phase == 1 && c.done,
            WWW w => phase == 1 && w.isDone,
            _ => phase == 1,
        };
        // phase 0: after FixedUpdate, 1: after Update
        internal static void Resume(int phase)
        {
            foreach (var c in all.ToList())
            {
                if (c.done) continue;
                if (c.owner.dead || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
                if (c.Ready(phase)) c.Step();
            }
            all.RemoveAll(c => c.done);
        }
    }
}
