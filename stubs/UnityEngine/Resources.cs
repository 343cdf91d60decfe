// Stand-in for Unity's Resources and for what prefabs and scenes hold: TextAssets are read from the Resources
// folder; art is a blank placeholder named after its path; a prefab is a placeholder template carrying the game
// component of its name; serialized fields of added components are filled with fresh objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        internal static string dir;
        static Dictionary<string, string> files;
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        internal static Object Load(string path, Type t)
        {
            if ((t == typeof(TextAsset) || t == typeof(Object)) && TextFile(path) is string file)
                return Cached(path + "|TextAsset", () => new TextAsset { name = Last(path), text = File.ReadAllText(file) });
            if (t == typeof(TextAsset)) return null;
            // A path that matches no text file gives a new placeholder GameObject here, cached per
            // path, whereas Unity returns null for a path with no asset there.
            if (t == typeof(Object) || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                var g = (GameObject)Cached(path + "|GameObject", () => Template(path));
                return typeof(Component).IsAssignableFrom(t) ? g.GetComponent(t) : g;
            }
            // Any other asset type also gets a fresh blank object named after the path's last
            // part, even where Unity would find nothing and return null.
            return Cached(path + "|" + t.Name, () => Fill.Asset(t, Last(path)));
        }
        static Object Cached(string key, Func<Object> make) => cache.TryGetValue(key, out var o) ? o : cache[key] = make();
        // <dir>/<path>.<any extension>, case aside
        static string TextFile(string path)
        {
            files ??= Directory.Exists(dir) ? Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta") && !f.EndsWith(".cs"))
                .GroupBy(f => Key(Path.ChangeExtension(Path.GetRelativePath(dir, f), null))).ToDictionary(x => x.Key, x => x.First()) : new Dictionary<string, string>();
            return files.TryGetValue(Key(path), out var f) ? f : null;
        }
        static string Key(string p) => p.Replace('\\', '/').ToLowerInvariant();
        static string Last(string p) => p.Substring(p.LastIndexOf('/') + 1);
        internal static void Reset() { cache.Clear(); files = null; }

        // a prefab or model: inactive as an asset, never updated; Instantiate gives a live copy
        static GameObject Template(string path)
        {
            var g = new GameObject(Last(path), true);
            if (path.StartsWith("Models/") || path.StartsWith("Prefabs/Building/") || path.StartsWith("Prefabs/Unit/"))
            {
                g.AddComponent<MeshRenderer>();
                Fill.Child(g, "mesh").AddComponent<SkinnedMeshRenderer>();
            }
            var t = Types.Find(Last(path));
            if (t != null && typeof(MonoBehaviour).IsAssignableFrom(t)) g.AddComponent(t);
            Scenes.ApplyPrefab(path, g);
            return g;
        }
    }

    // classes by name, in the game, the plugins, then the engine
    static class Types
    {
        static readonly Dictionary<string, Type> known = new Dictionary<string, Type>();
        static Assembly[] asms;
        internal static Type Find(string name)
        {
            if (known.TryGetValue(name, out var t)) return t;
            if (asms == null)
            {
                foreach (var n in new[] { "Assembly-CSharp", "Plugins" }) try { Assembly.Load(n); } catch (Exception) { }
                var me = typeof(Types).Assembly;
                asms = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == me.GetName().Name))
                    .OrderBy(a => a.GetName().Name == "Assembly-CSharp" ? 0 : a.GetName().Name == "Plugins" ? 1 : 2).Append(me).ToArray();
            }
            return known[name] = asms.SelectMany(a => a.GetTypes()).FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x) && !x.IsAbstract);
        }
    }

    // serialized fields: what a prefab or scene would hold
    static class Fill
    {
        /// <summary>
        /// Each array field of a fillable type gets this many fresh elements, where a real prefab
        /// holds whatever length was saved in it.
        /// </summary>
        internal const int ArrayLength = 10;
        const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && !Engine.IsEngineType(t); t = t.BaseType)
                foreach (var f in t.GetFields(F))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsDefined(typeof(HideInInspector)))
                        yield return f;
        }
        internal static void Fields(Component c)
        {
            foreach (var f in Serialized(c.GetType()))
                if (f.GetValue(c) == null && Make(f.FieldType, f.Name, c.gameObject) is object v) f.SetValue(c, v);
        }
        internal static object Make(Type ft, string name, GameObject owner)
        {
            if (ft == typeof(string)) return "";
            if (typeof(Events.UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract) return Activator.CreateInstance(ft);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (ft.IsArray)
            {
                var et = ft.GetElementType();
                if (!Fillable(et)) return null;
                var a = Array.CreateInstance(et, ArrayLength);
                for (int i = 0; i < a.Length; i++) a.SetValue(Make(et, name + "_" + i, owner), i);
                return a;
            }
            if (!Fillable(ft)) return null;
            if (ft == typeof(GameObject)) return Child(owner, name);
            if (typeof(Component).IsAssignableFrom(ft)) return Child(owner, name).AddComponent(Concrete(ft));
            return Asset(ft, name);
        }
        static bool Fillable(Type t) => typeof(Object).IsAssignableFrom(t) && (Engine.IsEngineType(t) || t.Assembly.GetName().Name == "Plugins") && Concrete(t) != null;
        static Type Concrete(Type t) =>
            t == typeof(Collider) ? typeof(BoxCollider) : t == typeof(Renderer) ? typeof(MeshRenderer) : t == typeof(UI.Graphic) ? typeof(UI.Image) :
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t.IsAbstract ? null : t;

        internal static GameObject Child(GameObject parent, string name)
        {
            var c = new GameObject(name, true) { asset = false };
            c.rt.parentT = parent.rt; parent.rt.children.Add(c.rt);
            return c;
        }
        internal static Object Asset(Type t, string name)
        {
            var o = (Object)Activator.CreateInstance(Concrete(t) ?? typeof(Texture));
            o.name = name;
            return o;
        }
    }
}
