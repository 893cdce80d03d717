/*
 * References to the level select buttons, the menu groups and the menu's open and close buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectButtons : MonoBehaviour {
	public CanvasGroup buttons;
	public CanvasGroup menu;
	public CanvasGroup menuButtons;
	public Button openMenu;
	public Button closeMenu;
}
