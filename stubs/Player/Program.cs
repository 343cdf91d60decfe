// Stand-in for the phone's screen and finger: a console host that loads the Title scene, runs frames at 30 a
// second and plays commands from a script file or standard input (see DESIGN.md, "The player").
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// A reader thread queues input lines while the main loop keeps running frames whenever no line is
/// waiting. Frames are paced against a stopwatch from start, so a late frame makes the next one
/// come sooner rather than letting the rate drift. Each command line is echoed, then run; every
/// command except wait, screen and quit is followed by Settle, which lets frames run until the
/// engine reports idle or about 30 seconds pass. A failing command prints its message after "!" and
/// the script goes on. The host stops on quit, when the engine asks to quit, or once input has
/// ended and every line has been taken.
/// </summary>
static class Player
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static long frames;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static int Main(string[] args)
    {
        EngineHost.Init();
        EngineHost.LoadScene("Title");
        // commands are read aside, so that the game keeps running while a person types
        var lines = new System.Collections.Concurrent.BlockingCollection<string>();
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        new Thread(() => { string l; while ((l = input.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        while (!EngineHost.QuitRequested && !lines.IsCompleted)
        {
            if (!lines.TryTake(out var line)) { Frame(); continue; }
            line = line.Trim();
            if (line == "" || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try { if (!Run(line)) break; }
            catch (Exception e) { Console.WriteLine("! " + (e is TargetInvocationException t ? t.InnerException : e).Message); }
        }
        return 0;
    }

    // one frame on the real clock: 30 a second
    static void Frame()
    {
        long due = frames * 1000 / 30 - clock.ElapsedMilliseconds;
        if (due > 0) Thread.Sleep((int)due);
        EngineHost.Frame(); frames++;
    }
    // at least one frame, then until nothing is on its way (at most 30 s), then one more
    static void Settle()
    {
        Frame();
        for (int i = 0; i < 900 && !EngineHost.Idle && !EngineHost.QuitRequested; i++) Frame();
        Frame();
    }

    static bool Run(string line)
    {
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest(int i) => string.Join(" ", w.Skip(i));
        float F(int i) => float.Parse(w[i], Inv);
        switch (w[0])
        {
            case "quit": return false;
            case "wait": for (int i = 0, n = (int)Math.Round(F(1) * 30); i < n && !EngineHost.QuitRequested; i++) Frame(); return true;
            case "call":
                if (!EngineHost.Call(w.Length > 2 ? w[1] + "(" + rest(2) + ")" : w[1])) throw new Exception("no active button or field is wired to " + rest(1));
                break;
            case "click": if (!EngineHost.Press(Btn(rest(1)))) Console.WriteLine("! button " + rest(1) + " cannot be pressed"); break;
            case "press":
            {
                string name = string.Join(" ", w.Skip(1).SkipLast(1));
                var b = Btn(name);
                if (!EngineHost.Down(b)) { Console.WriteLine("! button " + name + " cannot be pressed"); break; }
                for (int i = 0, n = (int)Math.Round(F(w.Length - 1) * 30); i < n && !EngineHost.QuitRequested; i++) Frame();
                EngineHost.Up(b);
                break;
            }
            case "type":
            {
                var (type, field) = Split(w[1]);
                var target = Active(type);
                var f = target.GetType().GetField(field, Any | BindingFlags.FlattenHierarchy) ?? throw new Exception("no field " + w[1]);
                EngineHost.Type(f.GetValue(target) as InputField ?? throw new Exception(w[1] + " is no InputField"), rest(2));
                break;
            }
            case "scroll":
            {
                var s = EngineHost.AllObjects().Where(g => g.activeInHierarchy && g.name == w[1]).Select(g => g.GetComponent<ScrollRect>()).FirstOrDefault(x => x != null)
                    ?? throw new Exception("no active scroll view " + w[1]);
                EngineHost.Scroll(s, new Vector2(F(2), F(3)));
                break;
            }
            case "tap": EngineHost.Tap(new Vector2(F(1), F(2))); break;
            case "tapobj":
            {
                var g = EngineHost.AllObjects().FirstOrDefault(x => x.activeInHierarchy && x.name == rest(1)) ?? throw new Exception("no active object " + rest(1));
                var col = g.GetComponentsInChildren<Collider>().FirstOrDefault();
                var cams = Object.FindObjectsOfType<Camera>().Where(c => c.enabled && (c.cullingMask & 1 << g.layer) != 0).ToList();
                var cam = cams.Contains(Camera.main) ? Camera.main : cams.FirstOrDefault() ?? Camera.main ?? throw new Exception("no camera");
                var p = cam.WorldToScreenPoint(col != null ? col.bounds.center : g.transform.position);
                Console.WriteLine("  tap " + p.x.ToString("F0", Inv) + " " + p.y.ToString("F0", Inv));
                EngineHost.Tap(new Vector2(p.x, p.y));
                break;
            }
            case "drag": EngineHost.Drag(new Vector2(F(1), F(2)), new Vector2(F(3), F(4)), 0.5f); break;
            case "hold": EngineHost.Hold(new Vector2(F(1), F(2)), new Vector2(F(3), F(4)), 1f, 0.5f); break;
            case "key":
                if (w.Length < 2 || w[1] != "escape") throw new Exception("only 'key escape'");
                EngineHost.Key(KeyCode.Escape); break;
            case "pause": EngineHost.Pause(true); break;
            case "resume": EngineHost.Pause(false); break;
            case "screen": Screen(); return true;
            default: throw new Exception("unknown command " + w[0]);
        }
        Settle();
        return true;
    }

    static Button Btn(string name) => EngineHost.AllObjects().Where(g => g.activeInHierarchy && Named(g, name)).Select(g => g.GetComponent<Button>())
        .FirstOrDefault(x => x != null) ?? throw new Exception("no active button " + name);
    // NAME, or OUTER/.../NAME when several have that name: the object NAME inside objects named so, outermost first
    static bool Named(GameObject g, string path)
    {
        var names = path.Split('/');
        var t = g.transform;
        if (t.name != names[^1]) return false;
        for (int i = names.Length - 2; i >= 0; i--)
        {
            do t = t.parent; while (t != null && t.name != names[i]);
            if (t == null) return false;
        }
        return true;
    }

    static (string, string) Split(string s) { int d = s.LastIndexOf('.'); if (d < 0) throw new Exception("write Component.member"); return (s.Substring(0, d), s.Substring(d + 1)); }
    static MonoBehaviour Active(string type) =>
        EngineHost.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<MonoBehaviour>())
            .FirstOrDefault(c => c.GetType().Name == type || c.GetType().FullName == type) ?? throw new Exception("no active " + type);

    // the open views: texts, input fields, buttons (and whether they can be pressed), images' sprites, tagged objects on the map
    // (for tapobj), by top-level object
    static void Screen()
    {
        foreach (var root in EngineHost.AllObjects().Where(g => g.transform.parent == null && g.activeInHierarchy))
        {
            var rows = new List<string>();
            foreach (var g in root.GetComponentsInChildren<Transform>().Select(t => t.gameObject))
            {
                if (g.GetComponent<Text>() is Text t && t.enabled && !string.IsNullOrEmpty(t.text)) rows.Add("  text   " + g.name + ": " + t.text.Replace("\n", " / "));
                if (g.GetComponent<InputField>() is InputField f) rows.Add("  input  " + g.name + ": " + f.text);
                if (g.GetComponent<Button>() is Button b) rows.Add("  button " + g.name + (b.image?.sprite != null ? " [" + b.image.sprite.name + "]" : "") + (b.IsInteractable() ? "" : " (cannot be pressed)"));
                else if (g.GetComponent<Image>() is Image i && i.enabled && i.sprite != null) rows.Add("  image  " + g.name + ": " + i.sprite.name);
                if (g.tag != "Untagged" && g.GetComponent<Collider>() != null) rows.Add("  object " + g.name + " (" + g.tag + ")");
            }
            if (rows.Count > 0) { Console.WriteLine(root.name); rows.ForEach(Console.WriteLine); }
        }
    }
}
