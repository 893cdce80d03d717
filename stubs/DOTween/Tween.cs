// Stand-in for the DOTween tweening library: the tween classes (Tween, Tweener, TweenerCore) and plug-in options.
using System;

namespace DG.Tweening
{
	public abstract class Tween
	{
		internal object target;
		internal Ease ease = Ease.OutQuad;
		internal float delay, duration, elapsed;
		internal bool active = true, started;
		internal TweenCallback onComplete;

		// Reads the start value once the delay has passed.
		internal abstract void Startup();
		internal abstract void Apply(float eased);

		internal void Advance(float deltaTime)
		{
			if (delay > 0)
			{
				delay -= deltaTime;
				if (delay > 0) return;
				deltaTime = -delay;
				delay = 0;
			}
			if (!started)
			{
				started = true;
				Startup();
			}
			elapsed += deltaTime;
			if (elapsed < duration)
			{
				Apply(DOTween.Evaluate(ease, elapsed / duration));
				return;
			}
			Apply(1);
			active = false;
			if (onComplete != null) onComplete();
		}
	}

	/// <summary>
	/// Empty in this stub; DOTween's Tweener also offers ChangeEndValue and ChangeStartValue.
	/// </summary>
	public abstract class Tweener : Tween
	{
	}
}

namespace DG.Tweening.Core
{
	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		readonly DOGetter<T1> getter;
		readonly DOSetter<T1> setter;
		readonly Func<T1, T1, float, T1> lerp;
		readonly T1 endValue;
		T1 startValue;

		internal TweenerCore(object target, DOGetter<T1> getter, DOSetter<T1> setter, T1 endValue, float duration, Func<T1, T1, float, T1> lerp)
		{
			this.target = target;
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
			this.lerp = lerp;
		}

		internal override void Startup()
		{
			startValue = getter();
		}

		internal override void Apply(float eased)
		{
			setter(eased == 1 ? endValue : lerp(startValue, endValue, eased));
		}
	}
}

namespace DG.Tweening.Plugins.Options
{
	public struct FloatOptions { }
	public struct VectorOptions { }
	public struct ColorOptions { }
}
