// Stand-in for Unity's UI: Graphic, the base of what the UI draws.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;

		// The alpha CrossFadeAlpha animates, kept apart from color as Unity's canvas renderer keeps it.
		float crossFadeAlpha = 1;
		IEnumerator crossFade;

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		// Fades to alpha over duration seconds (scaled or unscaled time), stopping a fade under way.
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			if (crossFade != null) StopCoroutine(crossFade);
			crossFade = null;
			if (duration <= 0 || !isActiveAndEnabled) crossFadeAlpha = alpha;
			else if (alpha != crossFadeAlpha) StartCoroutine(crossFade = CrossFade(crossFadeAlpha, alpha, duration, ignoreTimeScale));
		}

		IEnumerator CrossFade(float from, float to, float duration, bool ignoreTimeScale)
		{
			for (float elapsed = 0; elapsed < duration; )
			{
				elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
				crossFadeAlpha = Mathf.Lerp(from, to, elapsed / duration);
				yield return null;
			}
			crossFade = null;
		}
	}
}
