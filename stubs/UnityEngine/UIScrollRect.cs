// Stand-in for Unity's UI: ScrollRect, a view whose content is dragged, scrolled, pulled back and glides.
// Simplified: no scrollbars, no layout rebuild; the content is a child of the view (viewport).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }

		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> {}

		public RectTransform content;
		public RectTransform viewport;
		public bool horizontal = true;
		public bool vertical = true;
		public MovementType movementType = MovementType.Elastic;
		// The smooth time of the pull back when the content is past its bounds.
		public float elasticity = 0.1f;
		public bool inertia = true;
		// The share of the velocity left after one second.
		public float decelerationRate = 0.135f;
		public float scrollSensitivity = 1;
		public ScrollRectEvent onValueChanged = new ScrollRectEvent();

		Vector2 currentVelocity;
		bool isDragging;
		Vector2 dragStartCursor, dragStartPosition, lastPosition, lastMinGap, lastMaxGap;
		// In the view's local space; content bounds smaller than the view are grown to it around the content's pivot.
		Vector2 viewMin, viewMax, contentMin, contentMax;

		public RectTransform viewRect { get { return viewport != null ? viewport : (RectTransform)transform; } }

		public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(0, value); } }
		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(1, value); } }
		public Vector2 normalizedPosition { get { return new Vector2(GetNormalized(0), GetNormalized(1)); } }

		public override bool IsActive() { return base.IsActive() && content != null; }

		public virtual void StopMovement() { currentVelocity = Vector2.zero; }

		protected override void OnDisable()
		{
			isDragging = false;
			currentVelocity = Vector2.zero;
			base.OnDisable();
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) currentVelocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			dragStartCursor = ViewPoint(eventData.position);
			dragStartPosition = content.anchoredPosition;
			isDragging = true;
		}

		// The content follows the pointer; past its bounds (Elastic) it only goes a damped part of the way.
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!isDragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			Vector2 position = dragStartPosition + ViewPoint(eventData.position) - dragStartCursor;
			Vector2 offset = Offset(position - content.anchoredPosition);
			position += offset;
			if (movementType == MovementType.Elastic)
				for (int axis = 0; axis < 2; axis++)
					if (offset[axis] != 0) position[axis] -= RubberDelta(offset[axis], viewMax[axis] - viewMin[axis]);
			SetContentPosition(position);
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) isDragging = false;
		}

		public virtual void OnScroll(PointerEventData data)
		{
			if (!IsActive()) return;
			Vector2 position = content.anchoredPosition + new Vector2(data.scrollDelta.x, -data.scrollDelta.y) * scrollSensitivity;
			if (movementType == MovementType.Clamped) position += Offset(position - content.anchoredPosition);
			SetContentPosition(position);
		}

		// Released content is pulled back inside its bounds (Elastic) or glides on with its velocity
		// (inertia); while dragged, the velocity follows the content's movement.
		protected virtual void LateUpdate()
		{
			if (content == null) return;
			float deltaTime = Time.unscaledDeltaTime;
			if (deltaTime > 0)
			{
				if (!isDragging)
				{
					Vector2 position = content.anchoredPosition;
					Vector2 offset = Offset(Vector2.zero);
					for (int axis = 0; axis < 2; axis++)
					{
						if (movementType == MovementType.Elastic && offset[axis] != 0)
						{
							float speed = currentVelocity[axis];
							position[axis] = Mathf.SmoothDamp(position[axis], position[axis] + offset[axis], ref speed, elasticity, Mathf.Infinity, deltaTime);
							currentVelocity[axis] = Mathf.Abs(speed) < 1 ? 0 : speed;
						}
						else if (inertia)
						{
							currentVelocity[axis] *= Mathf.Pow(decelerationRate, deltaTime);
							if (Mathf.Abs(currentVelocity[axis]) < 1) currentVelocity[axis] = 0;
							position[axis] += currentVelocity[axis] * deltaTime;
						}
						else currentVelocity[axis] = 0;
					}
					if (movementType == MovementType.Clamped) position += Offset(position - content.anchoredPosition);
					SetContentPosition(position);
				}
				else if (inertia)
				{
					currentVelocity = Vector2.Lerp(currentVelocity, (content.anchoredPosition - lastPosition) / deltaTime, deltaTime * 10);
				}
			}
			lastPosition = content.anchoredPosition;

			UpdateBounds();
			if (contentMin - viewMin != lastMinGap || contentMax - viewMax != lastMaxGap)
			{
				lastMinGap = contentMin - viewMin;
				lastMaxGap = contentMax - viewMax;
				onValueChanged.Invoke(normalizedPosition);
			}
		}

		Vector2 ViewPoint(Vector2 screenPoint)
		{
			return viewRect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, viewRect.position.z));
		}

		void SetContentPosition(Vector2 position)
		{
			if (!horizontal) position.x = content.anchoredPosition.x;
			if (!vertical) position.y = content.anchoredPosition.y;
			if (position != content.anchoredPosition) content.anchoredPosition = position;
		}

		void UpdateBounds()
		{
			Rect view = viewRect.rect;
			viewMin = view.min;
			viewMax = view.max;
			Rect rect = content.rect;
			for (int i = 0; i < 4; i++)
			{
				Vector2 corner = viewRect.InverseTransformPoint(content.TransformPoint(new Vector3(i < 2 ? rect.xMin : rect.xMax, i % 2 == 0 ? rect.yMin : rect.yMax, 0)));
				contentMin = i == 0 ? corner : Vector2.Min(contentMin, corner);
				contentMax = i == 0 ? corner : Vector2.Max(contentMax, corner);
			}
			Vector2 excess = (viewMax - viewMin) - (contentMax - contentMin);
			for (int axis = 0; axis < 2; axis++)
			{
				if (excess[axis] <= 0) continue;
				contentMin[axis] -= excess[axis] * content.pivot[axis];
				contentMax[axis] += excess[axis] * (1 - content.pivot[axis]);
			}
		}

		// How far the content, moved by delta, must move back to stay inside the view (per scrolling axis).
		Vector2 Offset(Vector2 delta)
		{
			Vector2 offset = Vector2.zero;
			if (movementType == MovementType.Unrestricted) return offset;
			UpdateBounds();
			for (int axis = 0; axis < 2; axis++)
			{
				if (!(axis == 0 ? horizontal : vertical)) continue;
				float min = contentMin[axis] + delta[axis], max = contentMax[axis] + delta[axis];
				if (min > viewMin[axis]) offset[axis] = viewMin[axis] - min;
				else if (max < viewMax[axis]) offset[axis] = viewMax[axis] - max;
			}
			return offset;
		}

		// 0 when the content's low edge meets the view's, 1 when its high edge does.
		float GetNormalized(int axis)
		{
			UpdateBounds();
			float hidden = (contentMax[axis] - contentMin[axis]) - (viewMax[axis] - viewMin[axis]);
			if (hidden <= 0 || Mathf.Approximately(hidden, 0)) return viewMin[axis] > contentMin[axis] ? 1 : 0;
			return (viewMin[axis] - contentMin[axis]) / hidden;
		}

		void SetNormalized(int axis, float value)
		{
			UpdateBounds();
			float hidden = (contentMax[axis] - contentMin[axis]) - (viewMax[axis] - viewMin[axis]);
			float shift = viewMin[axis] - value * hidden - contentMin[axis];
			if (Mathf.Abs(shift) <= 0.01f) return;
			Vector2 position = content.anchoredPosition;
			position[axis] += shift;
			content.anchoredPosition = position;
			currentVelocity[axis] = 0;
		}

		// Nearly the overstretch when small, never more than viewSize.
		static float RubberDelta(float overStretching, float viewSize)
		{
			return (1 - 1 / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1)) * viewSize * Mathf.Sign(overStretching);
		}
	}
}
