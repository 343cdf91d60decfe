// Stand-in for Unity's Input: the touches, mouse and keys the host injected for the current frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { Escape = 27 }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal class FrameInput { public List<Touch> touches = new List<Touch>(); public List<KeyCode> keys = new List<KeyCode>(); }
        internal static readonly Queue<FrameInput> queue = new Queue<FrameInput>();
        static FrameInput cur = new FrameInput();
        static Vector3 mouse;

        internal static void Next()
        {
            cur = queue.Count > 0 ? queue.Dequeue() : new FrameInput();
            if (cur.touches.Count > 0) mouse = cur.touches[0].position;
        }
        internal static void Reset() { queue.Clear(); cur = new FrameInput(); mouse = Vector3.zero; }

        /// <summary>
        /// Setting false changes nothing here, as nothing reads it; Unity then reports only one
        /// touch.
        /// </summary>
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount => cur.touches.Count;
        public static Touch[] touches => cur.touches.ToArray();
        public static Touch GetTouch(int i) => cur.touches[i];
        public static Vector3 mousePosition => mouse;
        /// <summary>
        /// Always zero here; Unity reports the frame's scroll-wheel movement.
        /// </summary>
        public static Vector2 mouseScrollDelta => Vector2.zero;
        // the mouse mirrors the first touch, as on a phone
        static bool Phase(params TouchPhase[] p) => cur.touches.Count > 0 && p.Contains(cur.touches[0].phase);
        public static bool GetMouseButtonDown(int b) => b == 0 && Phase(TouchPhase.Began);
        public static bool GetMouseButton(int b) => b == 0 && Phase(TouchPhase.Began, TouchPhase.Moved, TouchPhase.Stationary);
        public static bool GetMouseButtonUp(int b) => b == 0 && Phase(TouchPhase.Ended, TouchPhase.Canceled);
        public static bool GetKeyDown(KeyCode k) => cur.keys.Contains(k);
    }
}
