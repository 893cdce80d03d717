/*
 * A ScrollRect with zoom. One pointer pans through the base class, a second touch during a pan
 * turns the gesture into a pinch, and the mouse wheel animates a zoom around the cursor. The zoom
 * level lives in scale, and SyncScale pushes it into content.localScale every LateUpdate, damping
 * any overshoot past the limits like a rubber band. When a pinch ends, the value is tweened back
 * into range. Wheel zooms and ZoomTo run as one tracked coroutine. While it runs, the base
 * LateUpdate is skipped so the ScrollRect's own movement cannot fight it. mode records idle,
 * panning or pinching, and the drag callbacks branch on it.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectWithZoom : ScrollRect
{
	[System.Serializable]
	public class ZoomEvent : UnityEvent<float> {}
	
	public float minimumScale = 1;
	public float maximumScale = 2;
	/// <summary>
	/// Logical zoom level. A pinch can push it outside the minimum-to-maximum range, and only its
	/// stretched form reaches the transform.
	/// </summary>
	public float scale;
	public float scrollDuration = 0.5f;
	/// <summary>
	/// Receives the clamped zoom level when a pinch or wheel zoom settles. Awake replaces this
	/// event, so listeners must be added from code afterwards.
	/// </summary>
	public ZoomEvent onEndZoom;
	
	
	private ScrollRectWithZoomMode mode;
	/// <summary>
	/// The running wheel or ZoomTo coroutine, or null. While it is null, the base LateUpdate runs
	/// again.
	/// </summary>
	private IEnumerator transition;
	
	private int firstPointerId;
	private int secondPointerId;
	private PointerEventData firstPointerEventData;
	private PointerEventData secondPointerEventData;
	private Vector2 firstPosition;
	private Vector2 secondPosition;
	private Vector2 midpoint;
	private Vector2 initialFirstPosition;
	private Vector2 initialSecondPosition;
	private Vector2 initialMidpoint;
	private float initialDistance;
	private float initialScale;
	private bool dragging;
	/// <summary>
	/// Zoom factor still pending from the wheel: 1 means none, above 1 means zooming in, below 1
	/// means zooming out.
	/// </summary>
	private float scaleDelta;
	
	
	protected override void Awake()
	{
		base.Awake();
		
		mode = ScrollRectWithZoomMode.None;
		scale = minimumScale;
		scaleDelta = 1;
		
		onEndZoom = new ZoomEvent();
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		dragging = false;
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		
		dragging = false;
		// No end-drag event reaches a disabled component, so the gesture ends here. Deactivating the
		// object also stops the running wheel or ZoomTo coroutine.
		mode = ScrollRectWithZoomMode.None;
		if (!gameObject.activeInHierarchy)
		{
			StopTransition();
			scaleDelta = 1;
		}
	}
	
	/// <summary>
	/// A pause can arrive mid-gesture with no end-drag event. The gesture is ended here with a
	/// synthetic left-button event, which resets mode and lets the base class finish its drag. A
	/// pinch also gets its scale settled.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			dragging = false;
			
			var eventData = new PointerEventData(EventSystem.current);
			eventData.button = PointerEventData.InputButton.Left;
			
			switch (mode)
			{
				case ScrollRectWithZoomMode.Panning: OnEndPan(eventData); break;
				case ScrollRectWithZoomMode.Zooming: OnEndZoom(eventData); OnEndPan(eventData); break;
			}
		}
	}
	
	public override void OnInitializePotentialDrag(PointerEventData eventData)
	{
		// The right button is treated as left so right-drag also pans, since the base ScrollRect
		// acts only on the left button.
		if (eventData.button == PointerEventData.InputButton.Right) eventData.button = PointerEventData.InputButton.Left;
		
		base.OnInitializePotentialDrag(eventData);
		
		// Touching the view cancels a running wheel or ZoomTo animation, and the zoom it had left.
		StopTransition();
		scaleDelta = 1;
	}
	
	public override void OnBeginDrag(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Right) eventData.button = PointerEventData.InputButton.Left;
		if (eventData.button != PointerEventData.InputButton.Left) return;
		
		// A pointer that begins a drag during a pan becomes the second pinch finger. Further
		// pointers during a pinch are ignored.
		switch (mode)
		{
			case ScrollRectWithZoomMode.None: OnBeginPan(eventData); break;
			case ScrollRectWithZoomMode.Panning: OnBeginZoom(eventData); break;
		}
	}
	
	private void OnBeginPan(PointerEventData eventData)
	{
		mode = ScrollRectWithZoomMode.Panning;
		firstPointerId = eventData.pointerId;
		firstPointerEventData = eventData;
		firstPosition = eventData.position;
		dragging = true;
		
		base.OnBeginDrag(eventData);
	}
	
	private void OnBeginZoom(PointerEventData eventData)
	{
		// Mouse pointers have negative ids in Unity's event system, so only two touches can start
		// a pinch. Otherwise the extra pointer is ignored and panning continues.
		if (!IsPointerTouch(firstPointerId) || !IsPointerTouch(eventData.pointerId)) return;
		
		mode = ScrollRectWithZoomMode.Zooming;
		
		secondPointerId = eventData.pointerId;
		secondPointerEventData = eventData;
		secondPosition = eventData.position;
		initialFirstPosition = firstPosition;
		initialSecondPosition = eventData.position;
		initialDistance = Vector2.Distance(initialFirstPosition, initialSecondPosition);
		initialScale = scale;
		// The midpoint is stored in content-local coordinates, so OnZoom can keep that same
		// content point under the fingers.
		initialMidpoint = content.InverseTransformPoint((initialFirstPosition + initialSecondPosition) / 2);
	}
	
	public override void OnEndDrag(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Right) eventData.button = PointerEventData.InputButton.Left;
		if (eventData.button != PointerEventData.InputButton.Left) return;
		// End events from pointers other than the two tracked fingers are ignored.
		if (eventData.pointerId != firstPointerId && eventData.pointerId != secondPointerId) return;
		
		dragging = false;
		
		switch (mode)
		{
			case ScrollRectWithZoomMode.Panning:
				
				OnEndPan(eventData);
				break;
			
			case ScrollRectWithZoomMode.Zooming:
				
				// When one finger lifts, the remaining finger takes over as a fresh pan using its
				// latest event data, then the zoom settles.
				if (eventData.pointerId == firstPointerId)
				{
					OnBeginPan(secondPointerEventData);
				}
				else if (eventData.pointerId == secondPointerId)
				{
					OnBeginPan(firstPointerEventData);
				}
				else
				{
					break;
				}
				
				OnEndZoom(eventData);
				break;
		}
	}
	
	private void OnEndPan(PointerEventData eventData)
	{
		mode = ScrollRectWithZoomMode.None;
		
		base.OnEndDrag(eventData);
	}
	
	private void OnEndZoom(PointerEventData eventData)
	{
		const float duration = 0.5f;
		
		// An overshooting pinch is tweened back to the nearest limit over half a second, and
		// inertia is stopped. Example: with maximum 2, a scale of 2.3 tweens to 2, and listeners
		// receive 2 at once.
		if (scale < minimumScale)
		{
			DOTween.To(
				() => scale,
				x => scale = x,
				minimumScale,
				duration
				
			).SetEase(Ease.OutCubic);
			
			StopMovement();
		}
		else if (scale > maximumScale)
		{
			DOTween.To(
				() => scale,
				x => scale = x,
				maximumScale,
				duration
				
			).SetEase(Ease.OutCubic);
			
			StopMovement();
		}
		
		onEndZoom.Invoke(Mathf.Clamp(scale, minimumScale, maximumScale));
	}
	
	public override void OnDrag(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Right) eventData.button = PointerEventData.InputButton.Left;
		if (eventData.button != PointerEventData.InputButton.Left) return;
		
		// Whichever tracked finger moved updates its stored position, and during a pinch both
		// positions feed OnZoom.
		if (eventData.pointerId == firstPointerId)
		{
			firstPosition = eventData.position;
			firstPointerEventData = eventData;
		}
		else if (eventData.pointerId == secondPointerId)
		{
			secondPosition = eventData.position;
			secondPointerEventData = eventData;
		}
		
		switch (mode)
		{
			case ScrollRectWithZoomMode.Panning: base.OnDrag(eventData); break;
			case ScrollRectWithZoomMode.Zooming: OnZoom(eventData); break;
		}
	}
	
	private void OnZoom(PointerEventData eventData)
	{
		float distance = Vector2.Distance(firstPosition, secondPosition);
		
		// Scale follows the ratio of finger distances. Example: at scale 1 with fingers 200 apart,
		// spreading them to 300 gives 1.5.
		scale = initialScale * distance / initialDistance;
		
		// The midpoint is measured from the viewport's center. Subtracting the stored content
		// point times the stretched scale puts that point back under the fingers.
		midpoint = (firstPosition + secondPosition) / 2 - viewport.rect.size / 2;
		
		content.anchoredPosition = midpoint - initialMidpoint * StretchScale(scale);
		
		SyncScale();
		
		//let do a rubber effect when hitting the bounds while zooming
		
		Vector2 anchoredPosition = content.anchoredPosition;
		
		// Where the content is past its bounds, it is pulled back to the bound, then pushed out
		// again by the damped RubberDelta amount. Example: 50 past the edge in a 1000-wide view
		// ends about 27 past it.
		Vector2 overlap = GetOverlap(anchoredPosition, scale);
		for (int i = 0; i < 2; i++)
		{
			if (overlap[i] != 0)
			
				anchoredPosition[i] += overlap[i] - RubberDelta(overlap[i], viewRect.rect.size[i]);
		}
		
		content.anchoredPosition = anchoredPosition;
	}
	
	public override void OnScroll(PointerEventData data)
	{
		// The wheel does nothing during a pan or pinch, nor a scroll with no vertical part.
		if (mode != ScrollRectWithZoomMode.None || data.scrollDelta.y == 0) return;
		
		int sign = (int) Mathf.Sign(data.scrollDelta.y);
		Vector2 localMousePosition = content.InverseTransformPoint(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
		
		// Reversing the wheel direction drops any zoom still pending in the other direction rather
		// than undoing it gradually.
		if ((sign > 0) != (scaleDelta > 1)) scaleDelta = 1;
		
		// Each tick multiplies the pending factor by 1 + scrollSensitivity. Example: with
		// sensitivity 0.1, scale 1.5 targets 1.65, and a second tick before the animation ends
		// compounds what remains.
		float step = Mathf.Pow(1 + scrollSensitivity, Mathf.Abs(sign));
		if (sign > 0) scaleDelta *= step;
		else scaleDelta /= step;
		
		// The factor is trimmed so the target stays in range. Example: at scale 1.9 with maximum
		// 2, the target of 2.09 becomes 2, and scaleDelta becomes 2/1.9.
		scaleDelta = Mathf.Clamp(scale * scaleDelta, minimumScale, maximumScale) / scale;
		
		Vector2 midpoint =  (Vector2) Input.mousePosition - viewport.rect.size / 2;
		// This offset keeps the content point under the cursor fixed at the target scale. The
		// overlap is added so the animation ends inside the bounds.
		Vector2 finalOffset = midpoint - localMousePosition * scale * scaleDelta;
		
		StopMovement();
		StopTransition();
		StartTransition(ScaleDeltaTransition(finalOffset + GetOverlap(finalOffset, scale * scaleDelta), scrollDuration));
	}
	
	private IEnumerator ScaleDeltaTransition(Vector2 finalOffset, float duration)
	{
		Vector2 initialOffset = content.anchoredPosition;
		
		float initialScale = scale;
		float finalScale = initialScale * scaleDelta;
		
		float elapsed = 0;
		while (elapsed < duration)
		{
			elapsed += Time.unscaledDeltaTime;
			float t = Easing.Cubic.Out(elapsed / duration);
			
			content.anchoredPosition = Vector2.Lerp(initialOffset, finalOffset, t);
			
			scale = Mathf.Lerp(initialScale, finalScale, t);
			// Recomputed every frame as the factor still to come, so a wheel tick mid-animation
			// builds on it. It falls toward 1 as scale nears the target.
			scaleDelta = finalScale / scale;
			
			yield return null;
		}
		
		content.anchoredPosition = finalOffset;
		
		scale = finalScale;
		
		onEndZoom.Invoke(Mathf.Clamp(scale, minimumScale, maximumScale));
		
		transition = null;
	}
	
	
	protected override void LateUpdate()
	{
		// The base LateUpdate applies the ScrollRect's own velocity and elastic pull, so it is
		// skipped while an animation drives the position.
		if (transition == null) base.LateUpdate();
		
		SyncScale();
	}
	
	public void SyncScale()
	{
		// The local variable shadows the field. The stretched value is applied equally to x and y,
		// with z kept at 1.
		float scale = StretchScale(this.scale);
		
		content.localScale = new Vector3(scale, scale, 1);
	}
	
	/// <summary>
	/// Animates to a given offset and scale. The scale is clamped and the offset pulled inside the
	/// bounds for that scale before animating. Unlike the wheel zoom, it does not invoke onEndZoom.
	/// </summary>
	public void ZoomTo(Vector2 finalOffset, float finalScale, float duration)
	{
		StopMovement();
		StopTransition();
		scaleDelta = 1;
		
		finalScale = Mathf.Clamp(finalScale, minimumScale, maximumScale);
		
		finalOffset += GetOverlap(finalOffset, finalScale);
		
		StartTransition(ZoomToTransition(finalOffset, finalScale, duration));
	}
	
	private IEnumerator ZoomToTransition(Vector2 finalOffset, float finalScale, float duration)
	{
		Vector2 initialOffset = content.anchoredPosition;
		
		float initialScale = scale;
		
		float elapsed = 0;
		while (elapsed < duration)
		{
			elapsed += Time.unscaledDeltaTime;
			float t = Easing.Cubic.InOut(elapsed / duration);
			
			content.anchoredPosition = Vector2.Lerp(initialOffset, finalOffset, t);
			
			scale = Mathf.Lerp(initialScale, finalScale, t);
			
			yield return null;
		}
		
		content.anchoredPosition = finalOffset;
		
		scale = finalScale;
		
		transition = null;
	}
	
	
	private void StopTransition()
	{
		if (transition != null)
		{
			StopCoroutine(transition);
			transition = null;
		}
	}
	
	private void StartTransition(IEnumerator transition)
	{
		// The enumerator is kept so StopTransition can stop this exact coroutine.
		StartCoroutine(this.transition = transition);
	}
	
	
	/// <summary>
	/// Works like the two-argument form but reads the current position and applied scale.
	/// </summary>
	private Vector2 GetOverlap()
	{
		Vector2 maxOffset = new Vector2(content.sizeDelta.x * content.localScale.x - viewRect.rect.width, content.sizeDelta.y * content.localScale.y - viewRect.rect.height) / 2;
		Vector2 minOffset = Vector2.zero;
		
		maxOffset = Vector2.Max(Vector2.zero, maxOffset);
		
		if (Mathf.Abs(content.anchoredPosition.x) > maxOffset.x) minOffset.x = (maxOffset.x - Mathf.Abs(content.anchoredPosition.x)) * Mathf.Sign(content.anchoredPosition.x);
		if (Mathf.Abs(content.anchoredPosition.y) > maxOffset.y) minOffset.y = (maxOffset.y - Mathf.Abs(content.anchoredPosition.y)) * Mathf.Sign(content.anchoredPosition.y);
		
		return minOffset;
	}
	
	private Vector2 GetOverlap(Vector2 offset, float scale)
	{
		// The allowed offset each way is half of how much larger the scaled content is than the
		// viewport, floored at 0. The result is the correction back onto that limit, or 0 when
		// inside. Example: content 2000 wide at scale 1 in a 1000-wide view allows 500 either way,
		// so an offset of 600 returns -100.
		Vector2 maxOffset = new Vector2(content.sizeDelta.x * scale - viewRect.rect.width, content.sizeDelta.y * scale - viewRect.rect.height) / 2;
		Vector2 minOffset = Vector2.zero;
		
		maxOffset = Vector2.Max(Vector2.zero, maxOffset);
		
		if (Mathf.Abs(offset.x) > maxOffset.x) minOffset.x = (maxOffset.x - Mathf.Abs(offset.x)) * Mathf.Sign(offset.x);
		if (Mathf.Abs(offset.y) > maxOffset.y) minOffset.y = (maxOffset.y - Mathf.Abs(offset.y)) * Mathf.Sign(offset.y);
		
		return minOffset;
	}
	
	
	private float StretchScale(float scale)
	{
		// Outside the range, the excess is damped with a view size of 1, so the applied scale
		// never goes a full 1 past a limit. Example: with maximum 2, a raw scale of 3 is applied
		// as about 2.35.
		if (scale < minimumScale) return minimumScale + RubberDelta(scale - minimumScale, 1);
		else if (scale > maximumScale) return maximumScale + RubberDelta(scale - maximumScale, 1);
		
		return scale;
	}
	
	private static float RubberDelta(float overStretching, float viewSize)
	{
		// Nearly linear for small excess, then approaches viewSize without reaching it, keeping
		// the excess's sign.
		return (1 - (1 / ((Mathf.Abs(overStretching) * 0.55f / viewSize) + 1))) * viewSize * Mathf.Sign(overStretching);
	}
	
	
	/// <summary>
	/// True from the start of a pan until its drag ends, the app pauses, or the component is
	/// enabled or disabled. It stays true while a pinch hands over to a pan.
	/// </summary>
	public bool IsDragging() { return dragging; }
	
	
	
	private static bool IsPointerTouch(int pointerId) { return pointerId >= 0; }
}
