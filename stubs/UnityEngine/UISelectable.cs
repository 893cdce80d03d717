// Stand-in for Unity's UI: Selectable, the base of the UI controls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public bool interactable = true;
		public Graphic targetGraphic;

		public Image image { get { return targetGraphic as Image; } }
		public Animator animator { get { return GetComponent<Animator>(); } }

		protected override void Awake()
		{
			base.Awake();
			if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
		}

		// Interactable unless switched off here or by an enabled CanvasGroup above (up to and including
		// the first one that ignores its parents).
		public virtual bool IsInteractable()
		{
			if (!interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				var group = t.GetComponent<CanvasGroup>();
				if (group == null || !group.enabled) continue;
				if (!group.interactable) return false;
				if (group.ignoreParentGroups) break;
			}
			return true;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}

		public virtual void OnPointerUp(PointerEventData eventData) {}
		public virtual void OnPointerEnter(PointerEventData eventData) {}
		public virtual void OnPointerExit(PointerEventData eventData) {}
	}
}
