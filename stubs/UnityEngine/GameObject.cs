// Stand-in for GameObject, Component, Behaviour and MonoBehaviour (components, activation, SendMessage, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal RectTransform rt;
        internal bool self = true, asset, persistent;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool asset)
        {
            this.name = name; this.asset = asset;
            rt = new RectTransform(); rt.Attach(this);
            if (!asset) Engine.roots.Add(this);
        }

        public Transform transform => rt;
        public GameObject gameObject => this;
        public bool activeSelf => self;
        public bool activeInHierarchy => self && !dead && (rt.parent == null ? !asset : rt.parent.gameObject.activeInHierarchy);
        // active ignoring the asset flag (prefab templates answer like Unity's prefab assets)
        internal bool ActiveChain => self && (rt.parent == null || rt.parent.gameObject.ActiveChain);

        public void SetActive(bool v)
        {
            if (self == v) return;
            bool was = activeInHierarchy; self = v;
            if (was && !activeInHierarchy) Engine.Deactivate(this);
            else if (!was && activeInHierarchy) Engine.Activate(this);
        }
        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t)) return rt;
            var c = (Component)Activator.CreateInstance(t, true);
            c.Attach(this);
            c.OnAdded();
            if (!Engine.IsEngineType(t)) Fill.Fields(c);
            if (c is MonoBehaviour m && activeInHierarchy && !Engine.loading) Engine.Wake(m);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => comps.FirstOrDefault(c => t.IsInstanceOfType(c));
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>(); Collect(this, l, includeInactive); return l.ToArray();
        }
        static void Collect<T>(GameObject g, List<T> l, bool all)
        {
            if (!all && !g.ActiveChain) return;
            l.AddRange(g.comps.OfType<T>());
            foreach (var c in g.rt.children) Collect(c.gameObject, l, all);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = rt; t != null; t = t.parent) { var c = t.gameObject.comps.OfType<T>().FirstOrDefault(); if (c != null) return c; }
            return default;
        }

        public void SendMessage(string method) => SendMessage(method, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string method, object arg) => SendMessage(method, arg, SendMessageOptions.RequireReceiver);
        public void SendMessage(string method, SendMessageOptions o) => SendMessage(method, null, o);
        public void SendMessage(string method, object arg, SendMessageOptions o)
        {
            if (!activeInHierarchy) return;
            bool got = false;
            foreach (var c in comps.OfType<MonoBehaviour>().ToList())
            {
                var m = Engine.Method(c.GetType(), method, arg);
                if (m == null) continue;
                got = true;
                Engine.Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            if (!got && o == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + method + " has no receiver!");
        }

        /// <summary>
        /// Only a whole name matches here, while Unity reads a name containing '/' as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.Live().FirstOrDefault(g => g.name == name);
        /// <summary>
        /// A tag that is not defined gives null here, where Unity throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.Live().FirstOrDefault(g => g.tag == tag);
    }

    public class Component : Object
    {
        internal GameObject go;
        internal void Attach(GameObject g)
        {
            go = g; dead = false; g.comps.Add(this);
            if (this is MonoBehaviour m) { m.awoken = m.started = m.on = false; Engine.behaviours.Add(m); }
        }
        internal virtual void OnAdded() { }
        internal virtual void OnCloned() { }
        public GameObject gameObject => go;
        public Transform transform => go.rt;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public void SendMessage(string m) => go.SendMessage(m);
        public void SendMessage(string m, object arg) => go.SendMessage(m, arg);
        public void SendMessage(string m, SendMessageOptions o) => go.SendMessage(m, o);
        public void SendMessage(string m, object arg, SendMessageOptions o) => go.SendMessage(m, arg, o);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour m && m.awoken && go.activeInHierarchy)
                {
                    if (value && !m.on) { m.on = true; Engine.Call(m, "OnEnable"); }
                    else if (!value && m.on) { m.on = false; Engine.Call(m, "OnDisable"); }
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, on;
        public bool useGUILayout { get; set; } = true;

        /// <summary>
        /// None of the StartCoroutine overloads check whether the object is active. Unity refuses
        /// to start a coroutine on an inactive GameObject and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator e) => Coroutine.Start(this, e, null);
        public Coroutine StartCoroutine(string method) => StartCoroutine(method, null);
        public Coroutine StartCoroutine(string method, object arg)
        {
            var m = Engine.Method(GetType(), method, arg);
            if (m == null) { Debug.LogError("Coroutine '" + method + "' couldn't be started!"); return null; }
            var e = Engine.Invoke(this, m, m.GetParameters().Length == 0 ? null : new[] { arg }) as IEnumerator;
            return e == null ? null : Coroutine.Start(this, e, method);
        }
        public void StopCoroutine(string method) { foreach (var c in Coroutine.all) if (c.owner == this && c.method == method) c.done = true; }
        public void StopCoroutine(IEnumerator e) { foreach (var c in Coroutine.all) if (c.owner == this && c.e == e) c.done = true; }
        public void StopCoroutine(Coroutine c) { if (c != null) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in Coroutine.all) if (c.owner == this) c.done = true; }
    }
}
