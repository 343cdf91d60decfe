// Stand-in for iTween (Pixelplacement): MoveTo/ScaleTo with an iTween.Hash of arguments, as the scripts call them.
// Keys: x, y, z (missing axes keep their value), islocal, time (default 1), delay, easetype (default easeOutExpo),
// oncomplete (a method name, private too, called by SendMessage on oncompletetarget, default the moved object),
// oncompleteparams. A new tween of the same kind on an object replaces the running one. Runs on the DOTween stand-in's runner.
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public static class iTween
{
	public enum EaseType { easeInCubic, easeOutCubic, easeInOutQuint, easeOutQuint }

	public static Hashtable Hash(params object[] args)
	{
		var h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Transform t = target.transform;
		if (args["islocal"] is bool local && local) Go(target, args, "MoveTo", () => t.localPosition, v => t.localPosition = v);
		else Go(target, args, "MoveTo", () => t.position, v => t.position = v);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Transform t = target.transform;
		Go(target, args, "ScaleTo", () => t.localScale, v => t.localScale = v);
	}

	static float Num(Hashtable h, string key, float dflt) => h.ContainsKey(key) ? Convert.ToSingle(h[key]) : dflt;

	static void Go(GameObject go, Hashtable h, string kind, Func<Vector3> get, Action<Vector3> set)
	{
		Transform tr = go.transform;
		string id = "iTween." + kind;
		TweenRunner.Kill(t => Equals(t.id, id) && ReferenceEquals(t.target, tr), false);
		var tw = new Tweener(tr, Num(h, "time", 1));
		Vector3 from = Vector3.zero, to = Vector3.zero;
		tw.startup = () => { from = get(); to = new Vector3(Num(h, "x", from.x), Num(h, "y", from.y), Num(h, "z", from.z)); };
		tw.apply = e => set(Tweener.L(from, to, e));
		tw.SetId(id).SetDelay(Num(h, "delay", 0));
		tw.SetEase(h["easetype"] is EaseType et ? (Ease)Enum.Parse(typeof(Ease), et.ToString().Substring(4)) : Ease.OutExpo);
		if (h["oncomplete"] is string method)
			tw.OnComplete(() =>
			{
				var receiver = h["oncompletetarget"] as GameObject ?? go;
				if (receiver == null) return;
				if (h.ContainsKey("oncompleteparams")) receiver.SendMessage(method, h["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
				else receiver.SendMessage(method, SendMessageOptions.DontRequireReceiver);
			});
	}
}
