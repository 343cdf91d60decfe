// Stand-in for Unity UI (UnityEngine.UI), UnityEvents and the EventSystem: components keep their state;
// text sizes are estimated from the text's length and font size.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction a) => calls.Add(a);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (var c in calls.ToList()) c(); }
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => calls.Add(a);
        public void Invoke(T0 v) { foreach (var c in calls.ToList()) c(v); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public class PointerEventData { }

    // one EventSystem that always exists; the player's map taps are never over UI
    public class EventSystem
    {
        public static EventSystem current { get; internal set; } = new EventSystem();
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject g) => currentSelectedGameObject = g;
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public sealed class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
        public TextAnchor alignment;
        string[] Lines => Regex.Replace(text ?? "", "<[^>]*>", "").Split('\n');
        // about half an em per Latin character, a full em for wide (CJK) characters
        public float preferredWidth => Lines.Max(l => l.Sum(ch => ch >= 0x1100 ? 1f : 0.55f)) * fontSize;
        public float preferredHeight => Lines.Length * fontSize * 1.2f;
    }

    public sealed class Image : Graphic
    {
        float fill = 1;
        public Sprite sprite;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public float preferredWidth => sprite == null ? 0 : sprite.rect.width;
        public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
    }

    public struct SpriteState { public Sprite pressedSprite; }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable = true;
        public Transition transition = Transition.ColorTint;
        public SpriteState spriteState;
        internal Graphic targetGraphic;
        public Image image => targetGraphic as Image;
        // a Selectable stands on a graphic, as in every prefab
        internal override void OnAdded() => targetGraphic = GetComponent<Graphic>() ?? go.AddComponent<Image>();
        // interactable, enabled, active, and no CanvasGroup above it refusing interaction
        public bool IsInteractable()
        {
            if (!interactable || !enabled || !go.activeInHierarchy) return false;
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup g && g.enabled && !g.interactable) return false;
            return true;
        }

        internal List<string> calls = new List<string>(), down = new List<string>(), up = new List<string>();
        internal void RunCalls(List<string> list = null) => Wiring.Run(this, list ?? calls);
    }

    // handlers wired as in the inspector (scenes.txt 'onclick=' / 'onendedit=' / 'onscroll=' / 'onenddrag=Class.Method[(arg)]', an EventTrigger's
    // 'ondown=' / 'onup='): the nearest such component above the control, else the first active one; a press (an edit's end, a
    // scroll) runs them before the listeners added in code
    static class Wiring
    {
        internal static void Run(Component from, List<string> calls)
        {
            foreach (var c in calls.ToList())
            {
                var m = Regex.Match(c, @"^(.+)\.(\w+)(?:\((.*)\))?$");
                var t = Types.Find(m.Groups[1].Value) ?? throw new Exception("no class " + m.Groups[1].Value);
                Component target = null;
                for (var tr = from.transform; tr != null && target == null; tr = tr.parent) target = tr.gameObject.GetComponent(t);
                target ??= (Component)Object.FindObjectOfType(t) ?? throw new Exception("no " + t.Name + " for " + c);
                bool arg = m.Groups[3].Success;
                var mi = Engine.Find(t, m.Groups[2].Value, arg ? 1 : 0) ?? throw new Exception("no method " + c);
                mi.Invoke(target, arg ? new[] { Convert.ChangeType(m.Groups[3].Value, mi.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) } : null);
            }
        }
    }

    public sealed class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public sealed class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public string text = "";
        public SubmitEvent onEndEdit = new SubmitEvent();
    }

    public sealed class Slider : Selectable
    {
        float v;
        public float value { get => v; set => v = Mathf.Clamp01(value); }
    }

    // its own rect is the viewport; the content moves within it (EngineHost.Scroll: a finger's drag)
    public sealed class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content;
        public bool horizontal = true, vertical = true, inertia = true;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        internal List<string> calls = new List<string>(), endDragCalls = new List<string>();
        internal void RunCalls() => Wiring.Run(this, calls);
    }

    public class Shadow : MonoBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }
    public sealed class Outline : Shadow { }
}
