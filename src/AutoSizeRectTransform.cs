/*
 * Resizes this RectTransform so it fits its active children that carry a LevelIcon, plus padding
 * on every side, then moves all children so those bounds are centred on the container's origin.
 * The bounds are in the container's local space.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class AutoSizeRectTransform : MonoBehaviour
{
    private RectTransform rectTransform;
    public Vector2 padding = Vector2.zero;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    public void AutoSizeContainer()
    {
        var min = default(Vector2);
        var max = default(Vector2);
        // The flag makes the first counted child seed the bounds, so they never wrongly include
        // the origin; with no counted child, min and max stay zero.
        var first = true;
        for (var i = 0; i < rectTransform.childCount; ++i)
        {
            var child = rectTransform.GetChild(i) as RectTransform;
            if (!child.gameObject.activeSelf) continue;

            // For levels, skip blocks and keep track of Level Icons only.
            if (!child.GetComponent<LevelIcon>()) continue;

            var rect = child.rect;
            var pos = (Vector2)child.localPosition;
            var scale = (Vector2)child.localScale;
            // Scaling the child's own rect by its local scale and adding its local position gives
            // that child's corners in container space.
            var imin = pos + Vector2.Scale(rect.min, scale);
            var imax = pos + Vector2.Scale(rect.max, scale);

            if (first)
            {
                first = false;
                min = imin;
                max = imax;
            }
            else
            {
                min = Vector2.Min(min, imin);
                max = Vector2.Max(max, imax);
            }
        }
        rectTransform.sizeDelta = max - min + padding * 2;
        // Example: icons spanning x from -10 to 30 give a shift of 10, so they end up spanning -20
        // to 20. Every child is moved by this, including skipped ones.
        var shift = (Vector3)((max + min) / 2f);
        for (var i = 0; i < rectTransform.childCount; ++i)
        {
            var child = rectTransform.GetChild(i) as RectTransform;
            child.localPosition -= shift;
        }
    }
}
