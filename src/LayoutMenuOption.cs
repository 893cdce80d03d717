/*
 * Moves this RectTransform to an angle in degrees on an ellipse around center. Negative sine makes
 * larger angles go clockwise. The option's submenu is then fanned out around that same angle.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class LayoutMenuOption : MonoBehaviour
{
	public LayoutMenu submenu;

	public void Layout(Vector2 center, Vector2 radius, float rotation)
	{
		RectTransform rectTransform = GetComponent<RectTransform>();
		rectTransform.anchoredPosition = center + new Vector2(Mathf.Cos(rotation * Mathf.Deg2Rad) * radius.x, -Mathf.Sin(rotation * Mathf.Deg2Rad) * radius.y);
		if (submenu)
		{
			submenu.Layout(rotation);
		}
	}
}
