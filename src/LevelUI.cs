/*
 * Holds a reference to one CanvasGroup of buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelUI : MonoBehaviour
{
    public CanvasGroup buttons;
}
