/*
 * Spreads the active options over an ellipse around center, fanned evenly on both sides of
 * rotationAtCenter by rotationStep, also in edit mode. Each option may lay out its own submenu.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class LayoutMenu : MonoBehaviour
{
	public RectTransform center;
	public LayoutMenuOption[] options;
	public Vector2 radius;
	public float rotationAtCenter;
	public float rotationStep;
	public bool autoLayout;

	void Start()
	{
		AutoLayout();
	}

	public void AutoLayout()
	{
		if (autoLayout)
		{
			Layout();
		}
	}
	public void Layout(float rotationOffset = 0.0f)
	{
		List<LayoutMenuOption> activeOptions = new List<LayoutMenuOption>();
		foreach (LayoutMenuOption option in options)
		{
			if (option.gameObject.activeSelf)
			{
				activeOptions.Add(option);
			}
		}

		// Centers the fan: with 3 active options, center is 1, so the angles are rotationAtCenter
		// minus step, plus 0 and plus step. Inactive options take no slot.
		float center = (activeOptions.Count - 1) / 2.0f;
		for (int index = 0; index < activeOptions.Count; index++)
		{
			LayoutMenuOption option = activeOptions[index];
			option.Layout(this.center.anchoredPosition, radius, rotationAtCenter + rotationOffset + rotationStep * (index - center));
		}
	}
}
