/*
 * Stretches a UI rectangle between two RectTransforms: Layout moves both world positions into the
 * parent's space, centres the line at their midpoint, sets its width to their distance with its
 * height kept, and turns it to their angle.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class ConnectionLine : MonoBehaviour {
    public RectTransform start;
    public RectTransform end;

    public void Layout() {
        var rectTransform = (RectTransform)transform;
        var parent = rectTransform.parent;
        Vector2 a = parent.InverseTransformPoint(start.position);
        Vector2 b = parent.InverseTransformPoint(end.position);
        var delta = b - a;

        rectTransform.localPosition = (a + b) / 2;
        rectTransform.sizeDelta = new Vector2(delta.magnitude, rectTransform.sizeDelta.y);
        rectTransform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
    }
}
