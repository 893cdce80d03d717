// Stand-in for the DOTween tweening library (DG.Tweening): the entry point, its delegates and the eases.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
	public delegate void TweenCallback();

	public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, OutBounce }

	public static class DOTween
	{
		static readonly List<Tween> tweens = new List<Tween>();

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Add(new TweenerCore<float, float, FloatOptions>(null, getter, setter, endValue, duration, (a, b, e) => a + (b - a) * e));
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return Add(new TweenerCore<Vector2, Vector2, VectorOptions>(null, getter, setter, endValue, duration,
				(a, b, e) => new Vector2(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e)));
		}

		internal static T Add<T>(T tween) where T : Tween
		{
			tweens.Add(tween);
			return tween;
		}

		// The stand-in's own: the engine's frame loop calls this once a frame, after Update and the
		// coroutines. Tweens started during the step begin next frame.
		internal static void Step()
		{
			foreach (Tween tween in tweens.ToArray())
			{
				if (!tween.active) continue;
				if (tween.target is Object obj && obj == null) tween.active = false;
				else
				{
					// As in DOTween's safe mode, a tween whose setter or callback throws is logged and killed.
					try { tween.Advance(Time.deltaTime); }
					catch (System.Exception e) { tween.active = false; Debug.LogException(e); }
				}
			}
			tweens.RemoveAll(tween => !tween.active);
		}

		// The stand-in's own: forgets every tween (a fresh player).
		internal static void Reset()
		{
			tweens.Clear();
		}

		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return -t * (t - 2);
				case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: t -= 1; return t * t * t + 1;
				case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : (t - 1) * (2 * t - 2) * (2 * t - 2) + 1;
				case Ease.OutBounce:
					if (t < 1 / 2.75f) return 7.5625f * t * t;
					if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
					if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
					t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
				default: return t;
			}
		}
	}
}
