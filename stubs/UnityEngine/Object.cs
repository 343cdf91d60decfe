// Stand-in for UnityEngine.Object (null-equality of destroyed objects, Instantiate, Destroy, Find), Debug and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool dead;
        internal Object CloneRaw() => (Object)MemberwiseClone();
        string nm = "";
        public virtual string name { get => nm; set => nm = value; }

        static bool Null(Object o) => o is null || o.dead;
        public static bool operator ==(Object a, Object b) => Null(a) || Null(b) ? Null(a) && Null(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Null(o);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && dead;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static Object Instantiate(Object o) => Clone.Of(o, null, null);
        public static T Instantiate<T>(T o) where T : Object => (T)Clone.Of(o, null, null);
        public static Object Instantiate(Object o, Vector3 pos, Quaternion rot) => Clone.Of(o, pos, rot);

        public static void Destroy(Object o) { if (!Null(o)) Engine.destroyQueue.Add(o); }
        public static void DontDestroyOnLoad(Object o)
        {
            Transform t = (o as GameObject)?.transform ?? (o as Component)?.transform;
            if (t != null) t.root.gameObject.persistent = true;
        }
        public static Object FindObjectOfType(Type t) => Engine.Live().SelectMany(g => g.comps).FirstOrDefault(c => t.IsInstanceOfType(c));
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Live().SelectMany(g => g.comps).OfType<T>().ToArray();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public static class Debug
    {
        /// <summary>
        /// Logging is off unless the UNITY_LOG environment variable is non-empty, and warnings and
        /// errors go out exactly like plain messages; Unity always records all three, each with its
        /// own level.
        /// </summary>
        static readonly bool on = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_LOG"));
        public static void Log(object m) { if (on) Console.Error.WriteLine(m); }
        public static void LogWarning(object m) => Log(m);
        public static void LogError(object m) => Log(m);
    }

    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

    // Instantiate: clones a GameObject hierarchy (or an asset), re-pointing references inside the clone
    static class Clone
    {
        public static Object Of(Object o, Vector3? pos, Quaternion? rot)
        {
            if (o is null || o.dead) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = (o as GameObject) ?? (o as Component)?.gameObject;
            if (src == null) { var a = o.CloneRaw(); a.name = o.name + "(Clone)"; return a; }
            var map = new Dictionary<Object, Object>();
            GameObject root = CopyTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, (Component)kv.Value, map);
            foreach (var v in map.Values) if (v is GameObject g) g.asset = false;
            var t = root.transform;
            Engine.roots.Add(root);
            if (pos.HasValue) t.position = pos.Value;
            if (rot.HasValue) t.rotation = rot.Value;
            Engine.Activate(root);
            return map[o];
        }

        static GameObject CopyTree(GameObject s, Dictionary<Object, Object> map)
        {
            var g = new GameObject(s.name, true) { tag = s.tag, layer = s.layer, self = s.self };
            map[s] = g;
            RectTransform st = s.rt, t = g.rt;
            map[st] = t;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            t.anchorMin = st.anchorMin; t.anchorMax = st.anchorMax; t.pivot = st.pivot; t.sizeDelta = st.sizeDelta;
            foreach (var c in s.comps)
                if (!(c is Transform))
                {
                    var n = Engine.IsEngineType(c.GetType()) ? (Component)c.CloneRaw() : (Component)Activator.CreateInstance(c.GetType(), true);
                    n.Attach(g); map[c] = n;
                    if (n is Behaviour b) b.enabledFlag = ((Behaviour)c).enabledFlag;
                }
            foreach (var ch in s.transform.children.ToList()) CopyTree(ch.gameObject, map).transform.SetParent(t, false);
            return g;
        }

        const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static void CopyFields(Component s, Component d, Dictionary<Object, Object> map)
        {
            bool eng = Engine.IsEngineType(s.GetType());
            for (Type t = s.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(F))
                {
                    if (f.IsInitOnly || !eng && (f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Kept(f.FieldType))) continue;
                    // The clone gets a fresh, empty event here, so no listeners carry over,
                    // whereas Unity's Instantiate copies the persistent listeners set up in the
                    // Inspector.
                    if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) f.SetValue(d, Activator.CreateInstance(f.FieldType));
                    else f.SetValue(d, Map(f.GetValue(s), map));
                }
            d.OnCloned();
        }

        // what Unity serializes, so copies; other fields keep the new instance's initial value
        static bool Kept(Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t)
            || t.IsArray && t.GetArrayRank() == 1 && Kept(t.GetElementType()) || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Kept(t.GetGenericArguments()[0])
            || t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);

        static object Map(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : o;
            if (v is Array a) { var b = (Array)a.Clone(); for (int i = 0; i < b.Length; i++) b.SetValue(Map(a.GetValue(i), map), i); return b; }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var n2 = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) n2.Add(Map(e, map));
                return n2;
            }
            return v;
        }
    }
}
