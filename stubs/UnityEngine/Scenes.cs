// Stand-in for Unity's scenes and prefab contents: reads scenes.txt (format in its header) and builds a scene's
// root objects on LoadLevel, or completes a prefab template, the way a saved scene or prefab would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// Builds the engine's objects from the text file named by file. All parses that file once and
    /// caches the result until Reset; it splits the file into scene and prefab sections of 'path:
    /// items' lines, and a prefab section's name may hold '*' wildcards. Load destroys the roots
    /// not marked persistent, applies the scene's section while Engine.loading is set, and only
    /// then activates the roots that appeared. ApplyPrefab applies every prefab section whose name
    /// matches a resource path to that template's root. Each line's path resolves to objects, which
    /// are created, found under their parent or added by Fill.Child. Each item then sets a flag,
    /// tag, name, layer, UI wiring, component or member by reflection, and a failing item is
    /// reported with its line while the rest still apply.
    /// </summary>
    static class Scenes
    {
        internal static string file;
        class Line { public int no; public string path; public string[] items; }
        class Section { public string kind, name; public Regex match; public List<Line> lines = new List<Line>(); }
        static List<Section> sections;

        static List<Section> All()
        {
            if (sections != null) return sections;
            sections = new List<Section>();
            if (!File.Exists(file)) { Note(0, "no scene file " + file); return sections; }
            Section cur = null; int no = 0;
            foreach (var raw in File.ReadAllLines(file))
            {
                no++; var s = raw.Trim();
                if (s == "" || s.StartsWith("#")) continue;
                int c = s.IndexOf(':');
                var head = s.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
                if (c < 0 && head.Length == 2 && (head[0] == "scene" || head[0] == "prefab"))
                    sections.Add(cur = new Section { kind = head[0], name = head[1], match = new Regex("^" + Regex.Escape(head[1]).Replace("\\*", ".*") + "$") });
                else if (c < 0 || cur == null) Note(no, "not a section or a 'path: items' line");
                else cur.lines.Add(new Line { no = no, path = s.Substring(0, c).Trim(), items = s.Substring(c + 1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries) });
            }
            return sections;
        }
        static void Note(int line, string m) => Console.Error.WriteLine("[scenes] " + (line > 0 ? "line " + line + ": " : "") + m);
        internal static void Reset() => sections = null;

        // LoadLevel: the scene's objects go (not those kept by DontDestroyOnLoad), the named scene's roots come
        internal static void Load(string scene)
        {
            // Unity's LoadLevel with a scene that can't be found logs an error and keeps the
            // current scene. Here the non-persistent objects go and loadedLevelName changes
            // anyway, so the new scene comes out empty.
            foreach (var r in Engine.roots.ToList()) if (!r.persistent) Engine.Kill(r);
            Application.loadedLevelName = scene; Time.levelStart = Time.time;
            var sec = All().FirstOrDefault(s => s.kind == "scene" && s.name == scene);
            if (sec == null) Note(0, "no scene " + scene);
            var before = new HashSet<GameObject>(Engine.roots);
            Engine.loading = true;
            try { if (sec != null) Apply(sec, null); }
            finally { Engine.loading = false; }
            foreach (var r in Engine.roots.Where(r => !before.Contains(r)).ToList()) Engine.Activate(r);
        }
        internal static void ApplyPrefab(string path, GameObject root)
        {
            foreach (var sec in All().Where(s => s.kind == "prefab" && s.match.IsMatch(path))) Apply(sec, root);
        }

        class Ctx { public Dictionary<string, GameObject> known = new Dictionary<string, GameObject>(); public GameObject root; public int no; }
        static void Apply(Section sec, GameObject root)
        {
            var c = new Ctx { root = root };
            foreach (var l in sec.lines)
            {
                c.no = l.no;
                foreach (var g in Resolve(c, l.path))
                    foreach (var it in l.items)
                        try { Item(c, g, it); } catch (Exception e) { Note(l.no, it + ": " + e.Message); }
            }
        }

        // ROOT/CHILD/...; NAME*N = NAME0..NAME{N-1}; '.' is a prefab's root
        static List<GameObject> Resolve(Ctx c, string path)
        {
            var cur = new List<(string, GameObject)> { ("", null) };
            foreach (var seg in path.Split('/'))
            {
                var m = Regex.Match(seg, @"^(.*)\*(\d+)$");
                var names = m.Success ? Enumerable.Range(0, int.Parse(m.Groups[2].Value)).Select(i => m.Groups[1].Value + i).ToArray() : new[] { seg };
                var next = new List<(string, GameObject)>();
                foreach (var (p, parent) in cur)
                    foreach (var n in names)
                    {
                        string key = p == "" ? n : p + "/" + n;
                        if (!c.known.TryGetValue(key, out var g))
                            g = c.known[key] = parent != null ? parent.transform.Find(n)?.gameObject ?? Fill.Child(parent, n)
                                : c.root != null ? (n == "." ? c.root : throw new Exception("a prefab's paths start at '.'")) : new GameObject(n);
                        next.Add((key, g));
                    }
                cur = next;
            }
            return cur.Select(x => x.Item2).ToList();
        }

        static void Item(Ctx c, GameObject g, string it)
        {
            int eq = it.IndexOf('='), dot = it.IndexOf('.');
            if (it == "inactive") g.self = false;
            else if (it == "prefab")
            {
                g.asset = true;
                if (g.rt.parentT != null) { g.rt.parentT.children.Remove(g.rt); g.rt.parentT = null; } else Engine.roots.Remove(g);
            }
            else if (it.StartsWith("tag=")) g.tag = it.Substring(4);
            else if (it.StartsWith("name=")) g.name = it.Substring(5);
            else if (it.StartsWith("onclick=")) (g.GetComponent<UI.Button>() ?? g.AddComponent<UI.Button>()).calls.Add(it.Substring(8));
            else if (it.StartsWith("ondown=")) (g.GetComponent<UI.Button>() ?? g.AddComponent<UI.Button>()).down.Add(it.Substring(7));
            else if (it.StartsWith("onup=")) (g.GetComponent<UI.Button>() ?? g.AddComponent<UI.Button>()).up.Add(it.Substring(5));
            else if (it.StartsWith("onendedit=")) (g.GetComponent<UI.InputField>() ?? g.AddComponent<UI.InputField>()).calls.Add(it.Substring(10));
            else if (it.StartsWith("onscroll=")) (g.GetComponent<UI.ScrollRect>() ?? g.AddComponent<UI.ScrollRect>()).calls.Add(it.Substring(9));
            else if (it.StartsWith("onenddrag=")) (g.GetComponent<UI.ScrollRect>() ?? g.AddComponent<UI.ScrollRect>()).endDragCalls.Add(it.Substring(10));
            else if (it.StartsWith("layer=")) g.layer = int.TryParse(it.Substring(6), out int l) ? l : LayerMask.NameToLayer(it.Substring(6));
            else if (dot >= 0 && (eq < 0 || dot < eq)) Member(c, g, it.Substring(0, dot), eq < 0 ? it.Substring(dot + 1) : it.Substring(dot + 1, eq - dot - 1), eq < 0 ? null : it.Substring(eq + 1));
            else if (eq < 0)
            {
                var t = Types.Find(it);
                if (t == null) Note(c.no, "no class " + it + ", skipped");
                else if (!g.comps.Any(x => x.GetType() == t)) g.AddComponent(t);
            }
            else throw new Exception("unknown item");
        }

        // Class.member=V, .member=V, .member[N]
        static void Member(Ctx c, GameObject g, string cls, string member, string value)
        {
            int len = -1;
            var lm = Regex.Match(member, @"^(\w+)\[(\d+)\]$");
            if (lm.Success) { member = lm.Groups[1].Value; len = int.Parse(lm.Groups[2].Value); }
            var ct = cls == "" ? null : Types.Find(cls) ?? throw new Exception("no class " + cls);
            const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            foreach (var comp in g.comps.Where(x => ct == null || ct.IsInstanceOfType(x)))
            {
                MemberInfo mi = null;
                for (Type t = comp.GetType(); mi == null && t != null; t = t.BaseType)
                    mi = (MemberInfo)t.GetField(member, F | BindingFlags.DeclaredOnly) ?? t.GetProperty(member, F | BindingFlags.DeclaredOnly);
                if (mi == null) continue;
                var f = mi as FieldInfo; var p = mi as PropertyInfo;
                Type mt = f?.FieldType ?? p.PropertyType;
                object v;
                if (len >= 0)
                {
                    var old = (f != null ? f.GetValue(comp) : p.GetValue(comp)) as Array;
                    var a = Array.CreateInstance(mt.GetElementType(), len);
                    for (int i = 0; i < len; i++) a.SetValue(old != null && i < old.Length ? old.GetValue(i) : Fill.Make(mt.GetElementType(), member + "_" + i, g), i);
                    v = a;
                }
                else v = value == "self" ? Obj(g, mt) : Convert(c, value, mt);
                var was = f != null ? f.GetValue(comp) : p.CanRead ? p.GetValue(comp) : null;
                if (f != null) f.SetValue(comp, v); else p.SetValue(comp, v);
                Drop(g, was, v);
                return;
            }
            throw new Exception("no member " + member);
        }

        // a filled child the member held (or held in its array) and no longer holds goes, as the prefab never had it
        static void Drop(GameObject g, object was, object now)
        {
            var keep = (now as IEnumerable)?.Cast<object>().ToList() ?? new List<object> { now };
            foreach (var o in (was as Array)?.Cast<object>() ?? new[] { was })
                if (o is Object u && !keep.Contains(o) && ((u as GameObject) ?? (u as Component)?.gameObject) is GameObject x && x != g && x.transform.parent == g.transform)
                    Engine.Kill(x);
        }

        static object Convert(Ctx c, string s, Type t)
        {
            var inv = CultureInfo.InvariantCulture;
            float[] F() => s.Split(',').Select(x => float.Parse(x, inv)).ToArray();
            if (s == "null" && !t.IsValueType) return null;
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(Vector2)) { var v = F(); return new Vector2(v[0], v[1]); }
            if (t == typeof(Vector3)) { var v = F(); return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0); }
            if (t == typeof(Color)) { var v = F(); return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1); }
            var et = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            if (et != null)
            {
                var items = typeof(Object).IsAssignableFrom(et) ? s.Split(',').SelectMany(x => Resolve(c, x)).Select(g => Obj(g, et)).ToList()
                    : s.Split(',').Select(x => Convert(c, x, et)).ToList();
                if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < a.Length; i++) a.SetValue(items[i], i); return a; }
                var l = (IList)Activator.CreateInstance(t); foreach (var x in items) l.Add(x); return l;
            }
            if (typeof(Object).IsAssignableFrom(t) && t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t)) return Resources.Load(s, t);
            if (typeof(Object).IsAssignableFrom(t)) return Obj(Resolve(c, s).Single(), t);
            return System.Convert.ChangeType(s, t, inv);
        }
        static object Obj(GameObject g, Type t) => t == typeof(GameObject) ? g : (object)g.GetComponent(t) ?? throw new Exception(g.name + " has no " + t.Name);
    }
}
