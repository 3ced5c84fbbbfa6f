// Stand-in for the DOTween library (DG.Tweening): value tweens by getter/setter, advanced by the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
	public delegate void TweenCallback();

	public enum Ease { Linear, InBack }

	public class Tweener {
		internal object id;
		internal Ease ease = Ease.Linear;
		internal float overshoot = 1.70158f, duration, elapsed;
		internal bool started, killed;
		internal TweenCallback onComplete;
		internal Action begin, finish;
		internal Action<float> apply;

		public Tweener SetId(object id) { this.id = id; return this; }
		public Tweener SetEase(Ease ease, float overshoot) { this.ease = ease; this.overshoot = overshoot; return this; }
		public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }

		internal float Eased(float t) {
			return ease == Ease.InBack ? t * t * ((overshoot + 1) * t - overshoot) : t;
		}
	}

	public static class DOTween {
		static readonly List<Tweener> tweens = new List<Tweener>();

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
			return Add(getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f);
		}

		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) {
			return Add(getter, setter, endValue, duration, (a, b, f) => new Vector3(a.x + (b.x - a.x) * f, a.y + (b.y - a.y) * f, a.z + (b.z - a.z) * f));
		}

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) {
			return Add(getter, setter, endValue, duration, (a, b, f) => new Color(a.r + (b.r - a.r) * f, a.g + (b.g - a.g) * f, a.b + (b.b - a.b) * f, a.a + (b.a - a.a) * f));
		}

		static Tweener Add<T>(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp) {
			T from = default(T);
			var t = new Tweener { duration = duration };
			t.begin = () => from = getter();
			t.apply = f => setter(lerp(from, end, f));
			t.finish = () => setter(end);
			tweens.Add(t);
			return t;
		}

		// Stops the tweens with this id (completing them first if asked); returns how many.
		public static int Kill(object id, bool complete = false) {
			int n = 0;
			foreach (Tweener t in tweens.ToArray()) {
				if (t.killed || !Equals(t.id, id)) continue;
				n++;
				if (complete) Finish(t); else Drop(t);
			}
			return n;
		}

		// Called by the frame loop once per frame. Tweens made during this step start on the next one.
		internal static void Step(float deltaTime) {
			foreach (Tweener t in tweens.ToArray()) {
				if (t.killed) continue;
				if (!t.started) { t.started = true; t.begin(); }
				t.elapsed += deltaTime;
				if (t.elapsed < t.duration) t.apply(t.Eased(t.elapsed / t.duration));
				else Finish(t);
			}
		}

		// Drops every tween (the loop calls it when a scene is unloaded).
		internal static void Clear() {
			foreach (Tweener t in tweens) t.killed = true;
			tweens.Clear();
		}

		static void Drop(Tweener t) { t.killed = true; tweens.Remove(t); }

		static void Finish(Tweener t) {
			Drop(t);
			t.finish();
			if (t.onComplete != null) t.onComplete();
		}
	}
}
