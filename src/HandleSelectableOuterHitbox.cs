/*
 * Forwards pointer events, on mobile only, to a Selectable reached through 2D colliders on layer
 * 11 under the pointer. A press sends enter and down to the nearest such Selectable and remembers
 * it by pointer id. Drag events go to that held Selectable. A release sends up and exit and keeps
 * the Selectable in `up`, so the click that follows can be forwarded. HasStolenFocus is true from
 * that release until the click.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HandleSelectableOuterHitbox :
	MonoBehaviour,
	IPointerDownHandler,
	IPointerUpHandler,
	IPointerClickHandler,
	IDragHandler,
	IInitializePotentialDragHandler
{
	private Dictionary<int, Selectable> held;

	private Selectable up;

	public bool HasStolenFocus
	{
		get
		{
			return (up != null);
		}
	}

	void Awake()
	{
		// A disabled Behaviour no longer receives EventSystem events, and its OnEnable never
		// creates the map.
		if (!Application.isMobilePlatform)
		{
			enabled = false;
		}
	}

	void OnEnable()
	{
		// A fresh map on each enable forgets pointers pressed before a disable.
		held = new Dictionary<int, Selectable>();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		Selectable outerHitbox = GetSelectableUnderPointer(eventData);
		if (outerHitbox)
		{
			// Enter comes before down, so the Selectable treats the pointer as inside it, as with
			// a direct touch.
			outerHitbox.OnPointerEnter(eventData);

			outerHitbox.OnPointerDown(eventData);
			held[eventData.pointerId] = outerHitbox;
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (held.ContainsKey(eventData.pointerId))
		{
			Selectable outerHitbox = held[eventData.pointerId];

			outerHitbox.OnPointerUp(eventData);
			outerHitbox.OnPointerExit(eventData);
			held.Remove(eventData.pointerId);

			// A release with no held Selectable clears `up`, so a click is forwarded only for a
			// press that started on a hitbox.
			up = outerHitbox;
		}
		else
		{
			up = null;
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		Selectable outerClickHitbox = up;
		if (outerClickHitbox)
		{
			// Base Selectable does not handle clicks, so only subclasses such as Button receive
			// one.
			if (outerClickHitbox is IPointerClickHandler)
			{
				IPointerClickHandler handler = outerClickHitbox as IPointerClickHandler;
				handler.OnPointerClick(eventData);
			}
			up = null;
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (held.ContainsKey(eventData.pointerId))
		{
			Selectable outerDragHitbox = held[eventData.pointerId];
			if ((outerDragHitbox as IDragHandler) != null)
			{
				IDragHandler handler = outerDragHitbox as IDragHandler;
				handler.OnDrag(eventData);
			}
		}
	}

	public void OnInitializePotentialDrag(PointerEventData eventData)
	{
		if (held.ContainsKey(eventData.pointerId))
		{
			Selectable outerDragInitHitbox = held[eventData.pointerId];
			if (outerDragInitHitbox is IInitializePotentialDragHandler)
			{
				IInitializePotentialDragHandler handler = outerDragInitHitbox as IInitializePotentialDragHandler;
				handler.OnInitializePotentialDrag(eventData);
			}
		}
	}

	private Selectable GetSelectableUnderPointer(PointerEventData eventData)
	{
		float nearest = float.PositiveInfinity;
		Selectable nearestSelectable = null;

		// The mask 1 << 11 limits the query to layer 11.
		Collider2D[] colliders = Physics2D.OverlapPointAll(eventData.position, 1 << 11);
		foreach (Collider2D collider in colliders)
		{
			Selectable selectable = collider.GetComponentInParent<Selectable>();
			if (selectable)
			{
				if (!selectable.isActiveAndEnabled || !selectable.IsInteractable())
				{
					continue;
				}
				float distance = Vector2.Distance(eventData.position, selectable.transform.position);
				// Distance is divided by the x scale, so larger Selectables win at equal range. At
				// 40 units with scale 1 and 60 units with scale 2, the scores are 40 and 30, and
				// the second is chosen. Inactive or non-interactable ones are skipped, and null
				// means none qualified.
				float distanceFromSelectable = distance / selectable.transform.localScale.x;
				if (distanceFromSelectable < nearest)
				{
					nearest = distanceFromSelectable;
					nearestSelectable = selectable;
				}
			}
		}

		return nearestSelectable;
	}
}
