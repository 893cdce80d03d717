// Stand-in for Unity's event system: EventSystem (current, selection, and the raycast over the UI).
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();

		GameObject selected;

		// The first enabled event system.
		public static EventSystem current { get { return systems.Count > 0 ? systems[0] : null; } }

		protected override void OnEnable() { base.OnEnable(); systems.Add(this); }

		protected override void OnDisable() { systems.Remove(this); base.OnDisable(); }

		public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { this.selected = selected; }

		// Every active, enabled raycast-target Graphic whose rect holds the point, topmost first. The
		// canvas is screen-space overlay, so world positions are screen pixels. Graphics are drawn in
		// depth-first hierarchy order over the loaded scenes' root objects, so the last drawn is on top.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			var drawn = new List<Graphic>();
			for (int i = 0; i < SceneManager.sceneCount; i++)
				foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
					Collect(root.transform, drawn);

			Vector2 point = eventData.position;
			for (int depth = drawn.Count - 1; depth >= 0; depth--)
			{
				Graphic graphic = drawn[depth];
				if (!Contains(graphic.rectTransform, point) || !PassesFilters(graphic.transform, point)) continue;
				raycastResults.Add(new RaycastResult {
					gameObject = graphic.gameObject, depth = depth, index = raycastResults.Count,
					screenPosition = point, worldPosition = new Vector3(point.x, point.y, graphic.transform.position.z) });
			}
		}

		static void Collect(Transform transform, List<Graphic> drawn)
		{
			if (!transform.gameObject.activeSelf) return;
			foreach (var graphic in transform.GetComponents<Graphic>())
				if (graphic.enabled && graphic.raycastTarget && graphic.rectTransform != null) drawn.Add(graphic);
			for (int i = 0; i < transform.childCount; i++) Collect(transform.GetChild(i), drawn);
		}

		// A CanvasGroup above with blocksRaycasts off hides the graphic (up to a group that ignores its
		// parents), and so does an enabled RectMask2D above whose rect does not hold the point.
		static bool PassesFilters(Transform transform, Vector2 point)
		{
			bool ignoreParentGroups = false;
			for (; transform != null; transform = transform.parent)
			{
				var mask = transform.GetComponent<RectMask2D>();
				if (mask != null && mask.isActiveAndEnabled && !Contains(transform as RectTransform, point)) return false;

				var group = transform.GetComponent<CanvasGroup>();
				if (group == null || !group.enabled || ignoreParentGroups) continue;
				if (!group.blocksRaycasts) return false;
				ignoreParentGroups = group.ignoreParentGroups;
			}
			return true;
		}

		// Whether the screen point lies in the rect's world-space quad (origin + a * u + b * v, 0 <= a, b <= 1).
		static bool Contains(RectTransform rectTransform, Vector2 point)
		{
			if (rectTransform == null) return false;
			Rect rect = rectTransform.rect;
			Vector2 origin = rectTransform.TransformPoint(new Vector3(rect.xMin, rect.yMin, 0));
			Vector2 u = (Vector2)rectTransform.TransformPoint(new Vector3(rect.xMax, rect.yMin, 0)) - origin;
			Vector2 v = (Vector2)rectTransform.TransformPoint(new Vector3(rect.xMin, rect.yMax, 0)) - origin;
			Vector2 d = point - origin;
			float det = u.x * v.y - u.y * v.x;
			if (det == 0) return false;
			float a = (d.x * v.y - d.y * v.x) / det, b = (u.x * d.y - u.y * d.x) / det;
			return a >= 0 && a <= 1 && b >= 0 && b <= 1;
		}
	}
}
