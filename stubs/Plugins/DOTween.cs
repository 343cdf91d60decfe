// Stand-in for DOTween (Demigiant): the tween calls the scripts make (DG.Tweening shortcuts on Transform,
// RectTransform, Material, CanvasGroup, UI Graphic/Outline, DOTween.To/Kill, tween chain settings, eases).
// Tweens move their values over the engine's frames (game time) from a hidden runner component.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Linear, InQuad, OutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, OutQuint, InOutQuint, InOutSine, InCirc, OutCirc, OutExpo, InBack, OutBack, OutBounce }

	public enum LoopType { Restart, Yoyo }

	public class Tweener
	{
		internal object id;
		internal UnityEngine.Object target;
		internal bool dead;
		internal Action startup;     // reads the start values when the tween starts (after its delay)
		internal Action<float> apply; // sets the value at an eased position 0..1
		readonly bool hasTarget;
		readonly float duration;
		float delay, time;
		int loops = 1;
		LoopType loopType;
		Ease ease = Ease.OutQuad;
		bool started;
		TweenCallback onStart, onUpdate, onComplete;

		internal Tweener(UnityEngine.Object target, float duration)
		{
			this.target = target;
			hasTarget = (object)target != null;
			this.duration = duration;
			TweenRunner.Add(this);
		}

		public Tweener SetEase(Ease e) { ease = e; return this; }
		public Tweener SetDelay(float d) { delay = d; return this; }
		public Tweener SetId(object i) { id = i; return this; }
		public Tweener SetLoops(int n, LoopType t = LoopType.Restart) { loops = n; loopType = t; return this; }
		public Tweener OnStart(TweenCallback c) { onStart = c; return this; }
		public Tweener OnUpdate(TweenCallback c) { onUpdate = c; return this; }
		public Tweener OnComplete(TweenCallback c) { onComplete = c; return this; }

		internal void Step(float dt)
		{
			if (hasTarget && target == null) { dead = true; return; } // target destroyed: stop silently
			if (delay > 0) { delay -= dt; if (delay > 0) return; dt = -delay; delay = 0; }
			Start();
			time += dt;
			int n = Math.Max(loops, 1);
			bool done = duration <= 0 || (loops >= 0 && time >= duration * n - 1e-5f); // the margin absorbs float sums of frame times
			int loop = done ? n - 1 : (int)(time / duration);
			float p = done ? 1 : (time - loop * duration) / duration;
			if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1 - p;
			apply(Eval(ease, p));
			onUpdate?.Invoke();
			if (done) { dead = true; onComplete?.Invoke(); }
		}

		void Start()
		{
			if (started) return;
			started = true;
			startup?.Invoke();
			onStart?.Invoke();
		}

		/// <summary>
		/// This always applies eased position 1, whatever the loops. DOTween instead ends a Yoyo
		/// tween with an even loop count back at its start. DOTween's Complete also does nothing to
		/// a tween with infinite loops, while this one ends it.
		/// </summary>
		internal void Complete()
		{
			Start();
			apply(1);
			dead = true;
			onComplete?.Invoke();
		}

		internal static Tweener Run<T>(UnityEngine.Object target, Func<T> get, Action<T> set, T to, float d, Func<T, T, float, T> lerp)
		{
			var t = new Tweener(target, d);
			T from = default(T);
			t.startup = () => from = get();
			t.apply = e => set(lerp(from, to, e));
			return t;
		}

		internal static float L(float a, float b, float e) => a + (b - a) * e;
		internal static Vector2 L(Vector2 a, Vector2 b, float e) => new Vector2(L(a.x, b.x, e), L(a.y, b.y, e));
		internal static Vector3 L(Vector3 a, Vector3 b, float e) => new Vector3(L(a.x, b.x, e), L(a.y, b.y, e), L(a.z, b.z, e));
		internal static Color L(Color a, Color b, float e) => new Color(L(a.r, b.r, e), L(a.g, b.g, e), L(a.b, b.b, e), L(a.a, b.a, e));

		static double In(double t, int p) => Math.Pow(t, p);
		static double Out(double t, int p) => 1 - Math.Pow(1 - t, p);
		static double InOut(double t, int p) => t < 0.5 ? In(2 * t, p) / 2 : 1 - In(2 - 2 * t, p) / 2;

		internal static float Eval(Ease e, double t)
		{
			const double c1 = 1.70158, c3 = c1 + 1, n1 = 7.5625, d1 = 2.75;
			switch (e)
			{
				case Ease.Linear: return (float)t;
				case Ease.InQuad: return (float)In(t, 2);
				case Ease.OutQuad: return (float)Out(t, 2);
				case Ease.InCubic: return (float)In(t, 3);
				case Ease.OutCubic: return (float)Out(t, 3);
				case Ease.InOutCubic: return (float)InOut(t, 3);
				case Ease.InQuart: return (float)In(t, 4);
				case Ease.OutQuart: return (float)Out(t, 4);
				case Ease.OutQuint: return (float)Out(t, 5);
				case Ease.InOutQuint: return (float)InOut(t, 5);
				case Ease.InOutSine: return (float)((1 - Math.Cos(Math.PI * t)) / 2);
				case Ease.InCirc: return (float)(1 - Math.Sqrt(1 - t * t));
				case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
				case Ease.OutExpo: return t >= 1 ? 1 : (float)(1 - Math.Pow(2, -10 * t));
				case Ease.InBack: return (float)(t * t * (c3 * t - c1));
				case Ease.OutBack: return (float)(1 + (t - 1) * (t - 1) * (c3 * (t - 1) + c1));
				default: // OutBounce
					if (t < 1 / d1) return (float)(n1 * t * t);
					if (t < 2 / d1) { t -= 1.5 / d1; return (float)(n1 * t * t + 0.75); }
					if (t < 2.5 / d1) { t -= 2.25 / d1; return (float)(n1 * t * t + 0.9375); }
					t -= 2.625 / d1; return (float)(n1 * t * t + 0.984375);
			}
		}
	}

	public static class DOTween
	{
		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
			=> Tweener.Run<int>(null, () => getter(), v => setter(v), endValue, duration, (a, b, e) => (int)Math.Round(a + (b - a) * (double)e));

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
			=> Tweener.Run<float>(null, () => getter(), v => setter(v), endValue, duration, Tweener.L);

		// kills the tweens with this id or this target
		public static void Kill(object idOrTarget, bool complete = false)
			=> TweenRunner.Kill(t => Equals(t.id, idOrTarget) || ReferenceEquals(t.target, idOrTarget), complete);
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform t, Vector3 to, float d) => Tweener.Run(t, () => t.localScale, v => t.localScale = v, to, d, Tweener.L);
		public static Tweener DOScale(this Transform t, float to, float d) => t.DOScale(new Vector3(to, to, to), d);
		public static Tweener DOLocalMove(this Transform t, Vector3 to, float d) => Tweener.Run(t, () => t.localPosition, v => t.localPosition = v, to, d, Tweener.L);

		public static Tweener DOLocalMoveX(this Transform t, float to, float d)
			=> Tweener.Run(t, () => t.localPosition.x, x => { var p = t.localPosition; p.x = x; t.localPosition = p; }, to, d, Tweener.L);

		public static Tweener DOLocalMoveY(this Transform t, float to, float d)
			=> Tweener.Run(t, () => t.localPosition.y, y => { var p = t.localPosition; p.y = y; t.localPosition = p; }, to, d, Tweener.L);

		// the shortest way to the end angles, each axis within 180 degrees
		public static Tweener DOLocalRotate(this Transform t, Vector3 to, float d)
		{
			Func<float, float, float, float> ang = (a, b, e) => a + (float)(Math.IEEERemainder(b - a, 360)) * e;
			return Tweener.Run(t, () => t.localEulerAngles, v => t.localEulerAngles = v, to, d,
				(a, b, e) => new Vector3(ang(a.x, b.x, e), ang(a.y, b.y, e), ang(a.z, b.z, e)));
		}

		// moves to the end position while the y axis makes numJumps arcs of height power
		public static Tweener DOLocalJump(this Transform t, Vector3 to, float power, int numJumps, float d)
		{
			// This is a single Tweener with a linear ease, whereas DOTween's DOLocalJump returns a
			// Sequence.
			var tw = Tweener.Run(t, () => t.localPosition, v => t.localPosition = v, to, d, (a, b, e) =>
			{
				var v = Tweener.L(a, b, e);
				float f = e * numJumps % 1;
				v.y += 4 * power * f * (1 - f);
				return v;
			});
			return tw.SetEase(Ease.Linear);
		}

		// rotates by the given angles, relative to the rotation it has, step by step
		public static Tweener DOBlendableRotateBy(this Transform t, Vector3 by, float d)
		{
			var tw = new Tweener(t, d);
			Vector3 done = Vector3.zero;
			tw.apply = e =>
			{
				var now = Tweener.L(Vector3.zero, by, e);
				t.Rotate(new Vector3(now.x - done.x, now.y - done.y, now.z - done.z));
				done = now;
			};
			return tw;
		}

		// the scale swings vibrato times around its start, damped to rest at the start
		public static Tweener DOPunchScale(this Transform t, Vector3 punch, float d, int vibrato, float elasticity)
		{
			// Here vibrato and elasticity must be passed, while DOTween's DOPunchScale defaults
			// them to 10 and 1.
			return Tweener.Run(t, () => t.localScale, v => t.localScale = v, punch, d, (a, b, e) =>
			{
				float s = (1 - e) * (float)Math.Sin(e * vibrato * Math.PI);
				if (s < 0) s *= elasticity;
				return new Vector3(a.x + b.x * s, a.y + b.y * s, a.z + b.z * s);
			}).SetEase(Ease.Linear);
		}

		public static Tweener DOAnchorPos(this RectTransform t, Vector2 to, float d) => Tweener.Run(t, () => t.anchoredPosition, v => t.anchoredPosition = v, to, d, Tweener.L);
		public static Tweener DOSizeDelta(this RectTransform t, Vector2 to, float d) => Tweener.Run(t, () => t.sizeDelta, v => t.sizeDelta = v, to, d, Tweener.L);

		public static Tweener DOFade(this Material m, float to, float d)
			=> Tweener.Run(m, () => m.color.a, a => { var c = m.color; c.a = a; m.color = c; }, to, d, Tweener.L);

		public static Tweener DOFade(this CanvasGroup g, float to, float d) => Tweener.Run(g, () => g.alpha, a => g.alpha = a, to, d, Tweener.L);

		public static Tweener DOFade(this Graphic g, float to, float d)
			=> Tweener.Run(g, () => g.color.a, a => { var c = g.color; c.a = a; g.color = c; }, to, d, Tweener.L);

		public static Tweener DOColor(this Graphic g, Color to, float d) => Tweener.Run(g, () => g.color, c => g.color = c, to, d, Tweener.L);
		public static Tweener DOColor(this Outline o, Color to, float d) => Tweener.Run(o, () => o.effectColor, c => o.effectColor = c, to, d, Tweener.L);

		/// <summary>
		/// Returns nothing here, as DOTween.Kill above does; in DOTween both return how many tweens
		/// they killed.
		/// </summary>
		public static void DOKill(this Component c, bool complete = false) => DOTween.Kill(c, complete);
		public static void DOKill(this Material m, bool complete = false) => DOTween.Kill(m, complete);
	}

	// The per-frame runner: one hidden component on a persistent GameObject, made when the first tween is;
	// made again when it was destroyed (its tweens go with it).
	sealed class TweenRunner : MonoBehaviour
	{
		static TweenRunner inst;
		readonly List<Tweener> tweens = new List<Tweener>();

		internal static void Add(Tweener t)
		{
			if (inst == null)
			{
				var go = new GameObject("[DOTween]");
				DontDestroyOnLoad(go);
				inst = go.AddComponent<TweenRunner>();
			}
			inst.tweens.Add(t);
		}

		internal static void Kill(Predicate<Tweener> match, bool complete)
		{
			if (inst == null) return;
			foreach (var t in inst.tweens.ToArray())
				if (!t.dead && match(t)) { if (complete) t.Complete(); t.dead = true; }
		}

		void Update()
		{
			float dt = Time.deltaTime;
			foreach (var t in tweens.ToArray())
			{
				if (t.dead) continue;
				try { t.Step(dt); }
				catch (Exception e) { t.dead = true; Debug.Log("DOTween: a tween stopped on an error: " + e.Message); }
			}
			tweens.RemoveAll(t => t.dead);
		}
	}
}
