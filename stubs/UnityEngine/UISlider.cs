// Stand-in for Unity's UI: Slider, a value between minValue and maxValue.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> {}

		public SliderEvent onValueChanged = new SliderEvent();

		float min = 0, max = 1, current;

		// Clamped to minValue..maxValue; raises onValueChanged only when the value changes.
		public float value { get { return current; } set { Set(value); } }

		void Set(float input)
		{
			float clamped = Mathf.Clamp(input, min, max);
			if (current == clamped) return;
			current = clamped;
			onValueChanged.Invoke(current);
		}
	}
}
