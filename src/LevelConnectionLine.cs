/*
 * Draws the line between two level icons on the level select map as either solid or dashed, with
 * optional faded ends, and tints every part by the state of the icon it starts from. SetColor has
 * to be called again whenever from.state changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelConnectionLine : MonoBehaviour {
	public LevelIcon from;
	public LevelIcon to;
	public Image solid;
	public Image dashed;
	public Image fadeLeft;
	public Image fadeRight;
	public Color lockedColor = new Color(0.5f, 0.5f, 0.5f, 1f);
	public Color unlockedColor = Color.white;
	public Color completedColor = new Color(1f, 0.8f, 0.2f, 1f);

	/// <summary>
	/// Exactly one of dashed and solid is shown; the getter reads only dashed.
	/// </summary>
	public bool Dashed {
		get { return dashed.gameObject.activeSelf; }
		set {
			dashed.gameObject.SetActive(value);
			solid.gameObject.SetActive(!value);
		}
	}

	public bool FadeLeft {
		get { return fadeLeft.gameObject.activeSelf; }
		set { fadeLeft.gameObject.SetActive(value); }
	}

	public bool FadeRight {
		get { return fadeRight.gameObject.activeSelf; }
		set { fadeRight.gameObject.SetActive(value); }
	}

	public void SetColor () {
		// Only the from icon's state counts, and any state other than Completed or Unlocked gets
		// lockedColor.
		Color color = from.state == LevelIconState.Completed ? completedColor : from.state == LevelIconState.Unlocked ? unlockedColor : lockedColor;
		foreach (var image in new Image[] { solid, dashed, fadeLeft, fadeRight }) {
			image.color = color;
		}
	}
}
