// The host's side of the engine stand-in (not Unity API): start, frames, input injection, pause, button presses,
// and a clean reset for tests. Used by stubs/Player and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static bool QuitRequested => Application.quit;
        public static IReadOnlyList<Exception> Errors => Engine.errors;
        // nothing queued or on its way: input, HTTP replies, phone messages, a level load
        public static bool Idle => Input.queue.Count == 0 && !WWW.InFlight && !Phone.Busy && Application.pendingLevel == null;

        public static void Init(string resourcesDir = null, string scenesFile = null, string persistentDataPath = null)
        {
            string b = AppContext.BaseDirectory;
            Resources.dir = resourcesDir ?? Path.Combine(b, "Resources");
            Scenes.file = scenesFile ?? Path.Combine(b, "scenes.txt");
            Application.persistentDataPath = persistentDataPath ?? Path.Combine(b, "persistent");
            Directory.CreateDirectory(Application.persistentDataPath);
            Reset();
        }

        // every object goes (DontDestroyOnLoad ones too) with OnDisable/OnDestroy, so that sockets close; all engine state starts again
        public static void Reset()
        {
            foreach (var g in Engine.roots.ToList()) Engine.Kill(g);
            foreach (var r in Resources.cache.Values) if (r is GameObject g) foreach (var x in Engine.Tree(g)) { x.dead = true; foreach (var c in x.comps) c.dead = true; }
            Engine.roots.Clear(); Engine.behaviours.Clear(); Engine.destroyQueue.Clear(); Engine.errors.Clear(); Coroutine.all.Clear();
            Resources.Reset(); Scenes.Reset(); PlayerPrefs.Reset(); Input.Reset(); Physics.Reset(); Phone.Reset(); Social.Reset(); WWW.Reset();
            EventSystem.current = new EventSystem();
            Application.loadedLevelName = ""; Application.pendingLevel = null; Application.quit = false;
            Time.time = Time.levelStart = 0; Time.frameCount = 0;
            // Every reset seeds the random generator with 0, so runs repeat. Unity seeds its
            // Random differently at each launch.
            Random.rng = new System.Random(0);
        }

        public static void LoadScene(string name) { Engine.FlushDestroys(); Application.pendingLevel = null; Scenes.Load(name); }

        public static void Frame()
        {
            // Game time advances exactly a thirtieth of a second per frame, whatever the real
            // clock does. In Unity, Time.time follows the real time each frame took.
            Time.frameCount++; Time.time = Time.frameCount / 30f;
            Input.Next(); WWW.Frame(); Phone.Deliver();
            Engine.Pass(null);
            // FixedUpdate and the physics step run exactly once per frame here. Unity instead runs
            // them as many times as its fixed timestep fits into the frame's time, which may be
            // zero or several.
            Engine.Pass("FixedUpdate"); Physics.Step(); Coroutine.Resume(0);
            Engine.Pass("Update"); Coroutine.Resume(1);
            Engine.Pass("LateUpdate");
            Engine.FlushDestroys();
            if (Application.pendingLevel is string level) { Application.pendingLevel = null; Scenes.Load(level); }
        }
        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }
        public static void RunSeconds(float s) => RunFrames((int)Math.Round(s * 30));
        // frames until cond holds (false after maxGameSeconds); waits a little real time while HTTP is on its way
        public static bool RunUntil(Func<bool> cond, float maxGameSeconds)
        {
            for (int i = 0; i < maxGameSeconds * 30; i++)
            {
                if (cond()) return true;
                if (WWW.InFlight) Thread.Sleep(2);
                Frame();
            }
            return cond();
        }

        static Touch T(Vector2 p, TouchPhase ph, Vector2 d = default) => new Touch { position = p, phase = ph, deltaPosition = d };
        static void Queue(Touch t) { var f = new Input.FrameInput(); f.touches.Add(t); Input.queue.Enqueue(f); }
        // touch down one frame, up the next
        public static void Tap(Vector2 p) { Queue(T(p, TouchPhase.Began)); Queue(T(p, TouchPhase.Ended)); }
        public static void Drag(Vector2 from, Vector2 to, float seconds) => Hold(from, to, 0, seconds);
        // touch down, held still for holdSeconds, moved to `to` over moveSeconds, lifted
        public static void Hold(Vector2 from, Vector2 to, float holdSeconds, float moveSeconds)
        {
            Queue(T(from, TouchPhase.Began));
            for (int i = 0; i < (int)Math.Round(holdSeconds * 30); i++) Queue(T(from, TouchPhase.Stationary));
            int n = Math.Max(1, (int)Math.Round(moveSeconds * 30));
            for (int i = 1; i <= n; i++) Queue(T(Vector2.Lerp(from, to, (float)i / n), TouchPhase.Moved, (to - from) / n));
            Queue(T(to, TouchPhase.Ended));
        }
        public static void Key(KeyCode k) { var f = new Input.FrameInput(); f.keys.Add(k); Input.queue.Enqueue(f); }

        public static void Pause(bool paused)
        {
            foreach (var m in Engine.Live().SelectMany(g => g.comps).OfType<MonoBehaviour>().ToList())
                if (!m.dead) Engine.Call(m, "OnApplicationPause", paused);
        }

        // a tap on the button: Down then Up; false when it can't be pressed
        public static bool Press(Button b) { if (!Down(b)) return false; Up(b); return true; }
        // the finger on the button: it becomes the selected object, its pointer-down handlers run; false when it can't be pressed
        public static bool Down(Button b)
        {
            if (b == null || !b.IsInteractable()) return false;
            EventSystem.current.SetSelectedGameObject(b.gameObject);
            try { b.RunCalls(b.down); } catch (Exception e) { Engine.Report(e); }
            return true;
        }
        // the finger lifted: its pointer-up handlers, then its click (wired handlers, then listeners) if it can still be pressed
        public static void Up(Button b)
        {
            try { b.RunCalls(b.up); if (b.IsInteractable()) { b.RunCalls(); b.onClick.Invoke(); } } catch (Exception e) { Engine.Report(e); }
        }

        // typing into a field: its text, then the handlers wired to the end of the edit and its listeners
        public static void Type(InputField f, string text)
        {
            f.text = text;
            try { f.RunCalls(); f.onEndEdit.Invoke(text); } catch (Exception e) { Engine.Report(e); }
        }

        // a finger drags the scroll view by delta: the components of its object that handle a drag's beginning hear it, the
        // content moves on the view's axes (pulled past its start or end as far as the finger goes), the view reports its
        // new position; let go, the handlers of the drag's end hear it and the content springs back between its start and
        // its end, halfway at a time, reporting each step (elastic)
        public static void Scroll(ScrollRect s, Vector2 delta)
        {
            try
            {
                foreach (var h in s.gameObject.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(new PointerEventData());
                Vector2 p = s.content.anchoredPosition, range = s.content.sizeDelta - ((RectTransform)s.transform).sizeDelta;
                if (s.horizontal) p.x += delta.x;
                if (s.vertical) p.y += delta.y;
                Vector2 end = new Vector2(s.horizontal ? Mathf.Clamp(p.x, -Mathf.Max(0, range.x), 0) : p.x, s.vertical ? Mathf.Clamp(p.y, 0, Mathf.Max(0, range.y)) : p.y);
                Scrolled(s, p, range);
                // After release, the content springs back to its end within this one call. Unity's
                // ScrollRect eases it back over the following frames.
                Wiring.Run(s, s.endDragCalls);
                while (p != end) Scrolled(s, p = Vector2.Distance(p, end) < 1 ? end : Vector2.Lerp(p, end, 0.5f), range);
            }
            catch (Exception e) { Engine.Report(e); }
        }
        static void Scrolled(ScrollRect s, Vector2 p, Vector2 range)
        {
            s.content.anchoredPosition = p;
            s.RunCalls();
            s.onValueChanged.Invoke(new Vector2(range.x > 0 ? -p.x / range.x : 0, range.y > 0 ? 1 - p.y / range.y : 1));
        }

        public static IEnumerable<GameObject> AllObjects() => Engine.Live(true);

        // the player's 'call': a handler wired in scenes.txt ("Class.Method" or "Class.Method(arg)") runs from the first active
        // control wired to it, as its press (an edit's end, a scroll) would; false when no active control is wired to it
        public static bool Call(string handler)
        {
            foreach (var c in AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.comps))
                if (c is Selectable s && (s.calls.Contains(handler) || s.down.Contains(handler) || s.up.Contains(handler))
                    || c is ScrollRect r && (r.calls.Contains(handler) || r.endDragCalls.Contains(handler)))
                {
                    EventSystem.current.SetSelectedGameObject(c.gameObject);
                    Wiring.Run(c, new List<string> { handler });
                    return true;
                }
            return false;
        }
    }
}
