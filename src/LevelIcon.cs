/*
 * A level's button on the level select map. SyncState shows or hides its child objects to match
 * state, and a pointer release raises onPointerUp with the level's index, but only while the
 * button is enabled and interactable. Listeners get the index, not the icon.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelIcon : MonoBehaviour, IPointerUpHandler {
	[System.Serializable]
	public class PointerUpEvent : UnityEvent<int> {}

	public int index;
	public LevelIconState state;
	public LevelUnlockPrerequisiteLogicGate prerequisites;
	public Animator animator;
	public Button button;
	public GameObject completed;
	public GameObject completedText;
	public GameObject locked;
	public GameObject unlockedText;
	public GameObject unlockedBackground;
	public GameObject completedFirstBorder;
	public GameObject completedSecondBorder;
	public RuntimeAnimatorController yellowStarAnimatorController;
	public RuntimeAnimatorController whiteStarAnimatorController;
	public PointerUpEvent onPointerUp;

	/// <summary>
	/// Must be called after state changes; the completed borders and the star animator controllers
	/// are not touched here.
	/// </summary>
	public void SyncState () {
		locked.SetActive(state == LevelIconState.Locked);
		unlockedText.SetActive(state == LevelIconState.Unlocked);
		unlockedBackground.SetActive(state == LevelIconState.Unlocked);
		completed.SetActive(state == LevelIconState.Completed);
		completedText.SetActive(state == LevelIconState.Completed);
	}

	public void OnPointerUp (PointerEventData eventData) {
		if (button.enabled && button.IsInteractable()) {
			onPointerUp.Invoke(index);
		}
	}
}
