using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

// Enforces the existence of the Camera component on the GameObject.
[RequireComponent(typeof(Camera))]
public class AutoSizeCamera : MonoBehaviour
{
    private static Vector3[] cornersPadding = new[]
    {
        new Vector3(-0.75f, 0.3f, -0.75f),
        new Vector3( 0.75f, 0.3f, -0.75f),
        new Vector3( 0.75f, 0.3f,  0.75f),
        new Vector3(-0.75f, 0.3f,  0.75f),
    };

    // Corners of a unit tile in the XZ plane.
    private static Vector3[] cornersNoPadding = new[]
    {
        new Vector3(-0.5f, 0.3f, -0.5f),
        new Vector3( 0.5f, 0.3f, -0.5f),
        new Vector3( 0.5f, 0.3f,  0.5f),
        new Vector3(-0.5f, 0.3f,  0.5f),
    };

    // Limit the camera's zoom.
    public float minimumLandscapeScale = 0.5f;
    public float minimumPortraitScale = 0.5f;
    public float minimumOptimalScaleMultiplier = 1.2f;  // Prevent camera from being too zoomed out at the start.
    public float mouseMaximumTileWidthInches;
    public float mouseMaximumZoomedMultiplier;
    public float touchMaximumTileWidthInches;
    public float touchMaximumZoomedTileWidthInches;
 
    // Where to position things in the camera.
    public List<Vector2> points;    // Area of the game.
    public List<Vector2> pointsAddedManually;
    public Vector2 center = Vector2.zero;

    public float zoom;

    // Anchor position for when the camera must be relative to a gameplay element.
    public Vector3 target;
    public float distance;
    public bool manual = false;
    public bool interactable = true;

    private enum InputMethod
    {
        None,
        Touch,
        Mouse,
    };

    public float scrollDuration;     // Time it takes to tween camera's zoom.
    public float scrollSensitivity;  // In percentages, how much to zoom in per scroll.

    // Persisting state between frame calculations.
    private new Camera camera;                  // Local reference to scaled camera.
    private float maximumScale;
    private float optimalScale;                 // Not necessarily in between minimum and maximum.
    private bool dragging;                      // Allow for multi-gesture input processing.
    private Vector2 firstPosition;              // First touch/mouseclick position.
    private Vector2 secondPosition;             // Second touch position.
    private Vector2 midpoint;                   // Midpoint between multi-touches or mouseclick position.
    private Vector2 offset;                     // Position from center that the drag pans to.
    public Vector2 Offset { get { return offset; } set { offset = value; } }
    private Vector2 velocity;                   // Used to create momentum and bouncing effect.
    public float OptimalScale { get { return optimalScale; } }

    private float scale;
    public float Scale { get { return scale; } set { scale = value; } }
    private float scaleDelta;
    private InputMethod inputMethod;            // Determine which of Touch, Mouse or None methods. Otherwise ambiguous.
    private Vector2 screenCenter;               // X = Width / 2, Y = Height / 2
    private Vector2 screenSize;                 // In pixels. Width and height of mobile or computer window in screen pixels.
    private Vector2 previousScreenSize;         // On mobile platforms the window can resize.
    private Vector2 initialFirstPosition;       // First touch position.
    private Vector2 initialSecondPosition;      // Second touch position.
    private Vector2 initialMidpoint;            // First midpoint calculated. Uses offset.
    private float initialScale;                 // First scale calculated.

    private Tweener scaleTweener, scaleDeltaTweener;
    private Tweener offsetTweener;


    // Minimum scale depends on the screen orientation.
    public float minimumScale { get { return Screen.height <= Screen.width ? minimumLandscapeScale : minimumPortraitScale; } }

    // Initializing variables.
    private void Awake()
    {
        camera = GetComponent<Camera>();  // Reference to unity component, to stretch it on method calls.
        dragging = false;
        offset = Vector2.zero;
        scaleDelta = 1f;
    }

    // Setting up the scene before starting.
    private void Start()
    {
        GetScreenSizeAndCenter();
        AutoSize();
        CalculateMaximumScale();
        CalculateOptimalScale();

        scale = optimalScale;

        SetSizeAndPositionFromScaleAndOffset();
        SetOptimalOffset();

        previousScreenSize = screenSize;
    }

    // Method runs after every frame has been processed, calculates stats and real size of the camera.
    private void LateUpdate()
    {
        GetScreenSizeAndCenter();
        OffsetFromTarget();
        AutoSize();
        AutoAdjustIfScreenSizeChanges();
        CalculateMaximumScale();
        CalculateOptimalScale();

        ScaleAndOffset();
        BounceAndFloat();

        SetSizeAndPositionFromScaleAndOffset();
    }

    // Forward scroll wheel events to the zoom handling.
    private void OnGUI()
    {
        if (Event.current.type == EventType.ScrollWheel)
        {
            OnScroll(-Event.current.delta.y);
        }
    }

    // Setting-up screen variables.
    private void GetScreenSizeAndCenter()
    {
        screenSize = new Vector2(Mathf.Max(1, Screen.width), Mathf.Max(1, Screen.height));
        screenCenter = screenSize / 2f;
    }

    private void OffsetFromTarget()
    {
        transform.position = target - transform.forward * distance;
    }

    // Given a collection of points, auto-size the orthographic camera to see them all.
    // Assuming origin is 0,0,0 - distance is not taken into account.
    private void AutoSize()
    {
        if(float.IsNaN(camera.orthographicSize) || camera.orthographicSize <= 0)
        {
            camera.orthographicSize = 20f;
        }

        var screenFitRect = GetScreenFitRect(); 

        var wantScreens = Mathf.Max(
            screenFitRect.width / screenSize.x,
            screenFitRect.height / screenSize.y
        );

        camera.orthographicSize *= wantScreens;
    }

    private void SetOptimalOffset()
    {
        var screenFitRect = GetScreenFitRect();
        var halfScreenSize = screenSize / 2f;

        for (int n = 0; n < 2; ++n)
        {
            var near = screenFitRect.min[n] + halfScreenSize[n];
            var far = screenFitRect.max[n] - halfScreenSize[n];
            if (near < 0)
            {
                offset[n] = near;
            }
            else if (far > 0)
            {
                offset[n] = far;
            }
        }
    }

    // Gives us a bounding box of the game.
    private Rect GetScreenFitRect()
    {
        var zero = (Vector2)camera.WorldToScreenPoint(Vector3.zero);
        var rect = new Rect();

        for (int n = 0; n < points.Count; ++n)
        {
            rect = ExpandRectForCorners(rect, points[n], zero, n >= 4 ? cornersNoPadding : cornersPadding);
        }

        for (int n = 0; n < pointsAddedManually.Count; ++n) {
            rect = ExpandRectForCorners(rect, pointsAddedManually[n], zero, cornersNoPadding);
        }

        return rect;
    }

    private Rect ExpandRectForCorners(Rect rect, Vector2 point, Vector2 center, Vector3[] corners)
    {
        foreach (var corner in corners)
        {
            var delta = (Vector2)camera.WorldToScreenPoint(new Vector3(point.x, 0, point.y) + corner) - center;

            rect.max = Vector2.Max(rect.max, delta);
            rect.min = Vector2.Min(rect.min, delta);
        }
        return rect;
    }

    // How zoomed in the camera is allowed to get at maximum.
    private void CalculateMaximumScale()
    {
        if (Input.mousePresent) {
            maximumScale = minimumScale * mouseMaximumZoomedMultiplier;
        } else {
            var tilePixels = GetMaxScreenPoint(Vector2.one, camera.WorldToScreenPoint(Vector3.zero));
            float tileInches = tilePixels.x / Screen.dpi;

            maximumScale = Mathf.Max(touchMaximumZoomedTileWidthInches / tileInches, minimumScale);
        }
    }

    // How zoomed in the camera is, by default.
    private void CalculateOptimalScale()
    {
        var tileWidth = Input.mousePresent ? mouseMaximumTileWidthInches : touchMaximumTileWidthInches;
        var tilePixels = GetMaxScreenPoint(Vector2.one, camera.WorldToScreenPoint(Vector3.zero));
        var tileInches = tilePixels.x / Screen.dpi;
        optimalScale = Mathf.Clamp(tileWidth / tileInches, minimumScale * minimumOptimalScaleMultiplier, 1f);
    }

    public void StopMovement()
    {
        velocity = Vector2.zero;
    }

    // Allows for various touch calculations: pinching, panning and catch-up beach ball effect.
    public void StartLateDrag()
    {
        // if a late drag happens, yet dragging is true or Touch Count is 0 means its impossible for it to be a drag.
        if (Input.touchCount == 0 || dragging) return;

        interactable = true;
        dragging = true;

        // Find the midpoint for the slingshot beach ball effect.
        if (Input.touchCount == 1)
        {
            Touch touchZero = Input.GetTouch(0);
            midpoint = touchZero.position;
            initialMidpoint = offset + midpoint;
            inputMethod = InputMethod.Touch;

            ClearOffsetTween();
        }

        else
        {
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            initialFirstPosition = touchZero.position;
            initialSecondPosition = touchOne.position;

            initialScale = scale;
            initialMidpoint = (offset + (initialFirstPosition + initialSecondPosition) / 2f - screenCenter) / initialScale;

            inputMethod = InputMethod.Touch;

            ResetScaleDelta();
            ClearScaleTween();
            ClearOffsetTween();
        }

        StopMovement();
    }

    private bool IsOverUI(Vector2 position) {
        var eventSystem = EventSystem.current;
        var data = new PointerEventData(eventSystem);
        var results = new List<RaycastResult>();

        data.position = position;
        eventSystem.RaycastAll(data, results);

        foreach(var result in results) {
            if(result.gameObject.layer == 5) {
                return true;
            }
        }

        return false;
    }

    // Process scale and offset of the camera: If there's multiple touches or 
    // mouse clicks, encapsulate.
    private void ScaleAndOffset()
    {
        if(!interactable) {
            dragging = false;
            return;
        }
        
        switch (inputMethod)
        {
            case InputMethod.None:
                ScaleAndOffsetDetect();
                break;
            case InputMethod.Touch:
                ScaleAndOffsetTouch();
                break;
            case InputMethod.Mouse:
                ScaleAndOffsetMouse();
                break;
        }
    }

    // Desktop/mobile state determination.
    // When in the editor, changing platforms also changes input methods.
    private void ScaleAndOffsetDetect()
    {
        if (Input.touchCount != 0)
        {
            ScaleAndOffsetTouch();
        }
        else if (Input.GetMouseButton(1))
        {
            ScaleAndOffsetMouse();
        }
    }

    // Handling mobile touch controls.
    private void ScaleAndOffsetTouch()
    {
        if (Input.touchCount == 1)
        {
            Touch touchZero = Input.GetTouch(0);

            if (touchZero.phase == TouchPhase.Began)
            {
                StartPan(touchZero.position);
                inputMethod = InputMethod.Touch;
            }
            else if (dragging)
            {
                UpdateVelocity(touchZero.position);

                if (touchZero.phase == TouchPhase.Moved)
                {
                    UpdatePan(touchZero.position);
                }
                else if (touchZero.phase == TouchPhase.Ended || touchZero.phase == TouchPhase.Canceled)
                {
                    EndPan();
                }
            }
        }

        else if (Input.touchCount == 2)
        {
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            // If pinch just started:
            if (touchZero.phase == TouchPhase.Began || touchOne.phase == TouchPhase.Began)
            {
                dragging = true;

                initialFirstPosition = touchZero.position;
                initialSecondPosition = touchOne.position;

                initialScale = scale;
                initialMidpoint = (offset + (initialFirstPosition + initialSecondPosition) / 2f - screenCenter) / initialScale;

                ResetScaleDelta();
                ClearScaleTween();
                ClearOffsetTween();
            }

            // On-going pinch:
            else if (dragging)
            {
                // If one finger is done before the pending one, resume panning for the other finger:
                if ((touchZero.phase == TouchPhase.Ended || touchOne.phase == TouchPhase.Ended))
                {
                    ResetScale();
                    StopMovement();

                    if(touchZero.phase != TouchPhase.Ended)
                    {
                        midpoint = touchZero.position;
                        initialMidpoint = offset + midpoint;
                    }
                    else if(touchOne.phase != TouchPhase.Ended)
                    {
                        midpoint = touchOne.position;
                        initialMidpoint = offset + midpoint;
                    }
                    else
                    {
                        EndPan();
                    }
                }

                else if (touchZero.phase == TouchPhase.Moved || touchOne.phase == TouchPhase.Moved)
                {
                    firstPosition = touchZero.position;
                    secondPosition = touchOne.position;

                    var initialDistance = Vector2.Distance(initialFirstPosition, initialSecondPosition);
                    var distance = Vector2.Distance(firstPosition, secondPosition);
                    scale = initialScale * distance / initialDistance;

                    midpoint = (firstPosition + secondPosition) / 2f - screenCenter;
                    offset = initialMidpoint * StretchScale(scale) - midpoint;
                }
            }
        }
    }

    // Handling mouse zoom in and out/panning and stopping the pan.
    private void ScaleAndOffsetMouse()
    {
        if(!dragging)
        {
            if(Input.GetMouseButtonDown(1)) {
                StartPan(Input.mousePosition);
                inputMethod = InputMethod.Mouse;
            }

            return;
        }

        UpdateVelocity(Input.mousePosition);

        if(!Input.GetMouseButton(1))
        {
            EndPan();
        }
        else
        {
            UpdatePan(Input.mousePosition);
        }
    }

    // Added push and pull affect when camera reaches a specific point.
    private void BounceAndFloat()
    {
        if (dragging || manual || offsetTweener != null) return;

        var overlap = GetOverlap(Vector2.zero, StretchScale(scale) / zoom);

        for (int n = 0; n < 2; ++n)
        {
            if (overlap[n] != 0)
            {
                var newVelocity = velocity[n];
                offset[n] = Mathf.SmoothDamp(offset[n], offset[n] + overlap[n], ref newVelocity, 0.2f, Mathf.Infinity, Time.unscaledDeltaTime);
                velocity[n] = newVelocity;
            }
            else
            {
                velocity[n] *= Mathf.Pow(0.135f, Time.unscaledDeltaTime);
                if (Mathf.Abs(velocity[n]) < 1)
                {
                    velocity[n] = 0;
                }

                offset[n] = offset[n] + (velocity[n] * Time.unscaledDeltaTime);
            }
        }
    }

    private void StartPan(Vector2 position)
    {
        if (IsOverUI(position)) return;

        dragging = true;
        midpoint = position;
        initialMidpoint = offset + position;
        StopMovement();
        ClearOffsetTween();
    }

    private void UpdateVelocity(Vector2 position)
    {
        var positionVelocity = (midpoint - position) / Time.unscaledDeltaTime;
        velocity = Vector2.Lerp(velocity, positionVelocity, Time.unscaledDeltaTime * 10);
    }

    private void UpdatePan(Vector2 position)
    {
        midpoint = position;
        offset = initialMidpoint - midpoint;
    }

    private void EndPan()
    {
        dragging = false;
        inputMethod = InputMethod.None;
    }

    private void ResetScale(float duration = 0.5f)
    {
        ResetScaleDelta();
        ClearScaleTween();

        if (scale < minimumScale)
        {
            SetScaleTween(DOTween.To(() => scale, x => scale = x, minimumScale, duration).SetEase(Ease.OutCubic));
        }
        else if (scale > maximumScale)
        {
            SetScaleTween(DOTween.To(() => scale, x => scale = x, maximumScale, duration).SetEase(Ease.OutCubic));
        }
    }

    public void ResetToOptimalScale(float duration = 0.5f, Ease ease = Ease.OutCubic) {
        ResetToScaleAndOffset(optimalScale, Vector2.zero, duration, ease);
    }

    public void ResetToScaleAndOffset(float newScale, Vector2 newOffset, float duration = 0.5f, Ease ease = Ease.OutCubic)
    {
        StopMovement();
        ResetScaleDelta();
        ClearScaleTween();
        ClearOffsetTween();

        scaleDelta = 1f;

        if (scale != newScale)
        {
            SetScaleTween(DOTween.To(() => scale, x => scale = x, newScale, duration).SetEase(ease));
        }

        if (offset != newOffset)
        {
            SetOffsetTween(DOTween.To(() => offset, x => offset = x, newOffset, duration).SetEase(ease));
        }
    }

    private void ClearScaleTween()
    {
        if (scaleTweener != null)
        {
            scaleTweener.Kill();
            scaleTweener = null;
        }
    }

    private void SetScaleTween(Tweener tweener)
    {
        tweener.OnComplete(ClearScaleTween);
        scaleTweener = tweener;
    }

    private void ClearScaleDeltaTween()
    {
        if (scaleDeltaTweener != null)
        {
            scaleDeltaTweener.Kill();
            scaleDeltaTweener = null;
        }
    }

    private void SetScaleDeltaTween(Tweener tweener)
    {
        tweener.OnComplete(ClearScaleDeltaTween);
        scaleDeltaTweener = tweener;
    }

    private void ResetScaleDelta()
    {
        ClearScaleDeltaTween();
        scaleDelta = 1f;
    }

    private void ClearOffsetTween()
    {
        if (offsetTweener != null)
        {
            offsetTweener.Kill();
            offsetTweener = null;
        }
    }

    private void SetOffsetTween(Tweener tweener)
    {
        tweener.OnComplete(ClearOffsetTween);
        offsetTweener = tweener;
    }

    // Stretch the screen by a scale.
    // Rubber bands effect.
    private void SetSizeAndPositionFromScaleAndOffset()
    {
        camera.orthographicSize /= StretchScale(scale) * zoom;
        var screenPosition = manual || offsetTweener != null ? offset : GetRubberOffset();
        var worldPosition = camera.ScreenToWorldPoint(screenPosition + screenCenter - center);
        var targetLocalPosition = transform.InverseTransformPoint(worldPosition);
        camera.transform.localPosition += camera.transform.right * targetLocalPosition.x + camera.transform.up * targetLocalPosition.y;
    }

    // Set the offset (in pixels) that the camera uses for stretching back to normal pixel scales.
    private Vector2 GetRubberOffset() {
        var result = offset;
        var overlap = GetOverlap(Vector2.zero, 1f / zoom / zoom);

        for (int n = 0; n < 2; ++n)
        {
            if (overlap[n] != 0)
            {
                result[n] += overlap[n] - RubberDelta(overlap[n], screenSize[n]);
            }
        }

        return result;
    }

    // Stretch the camera based on its distance from minimum.
    private float StretchScale(float scale)
    {
        if (manual) return scale;

        if (scale < minimumScale)
        {
            return minimumScale + RubberDelta(scale - minimumScale, 1f);
        }
        else if (scale > maximumScale)
        {
            return maximumScale + RubberDelta(scale - maximumScale, 1f);
        }
        return scale;
    }

    // Rubber stretch gives us the effect of a beach ball bouncing between points.
    private static float RubberDelta(float overStretching, float viewSize)
    {
        return (1f - 1f / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1f)) * viewSize * Mathf.Sign(overStretching);
    }

    // Get offset needed to pixel align screen fit rect. And then some.
    // Super important method.
    private Vector2 GetOverlap(Vector2 offsetBy, float scaleBy)
    {
        var screenFitRect = GetScreenFitRect();

        var viewMin = screenFitRect.min * scaleBy;
        var viewMax = screenFitRect.max * scaleBy;

        // If more than 1 screen wide, force center.
        for (int n = 0; n < 2; ++n)
        {
            if (viewMin[n] < -viewMax[n])
            {
                viewMax[n] = -viewMin[n];
            }
            else if (viewMax[n] > -viewMin[n])
            {
                viewMin[n] = -viewMax[n];
            }
        }

        var fitSize = viewMax - viewMin;
        var overflowMin = viewMin - offset - offsetBy + screenCenter;
        var overflowMax = viewMax - offset - offsetBy - screenCenter;
        var result = Vector2.zero;
        for (int n = 0; n < 2; ++n)
        {
            if (fitSize[n] < screenSize[n])
            {
                result[n] = -offset[n] - offsetBy[n];
            }
            else if (overflowMin[n] > 0)
            {
                result[n] = overflowMin[n];
            }
            else if (overflowMax[n] < 0)
            {
                result[n] = overflowMax[n];
            }
        }
        return result;
    }

    public Vector2 GetMaxScreenPoint(Vector2 size, Vector2 center)
    {
        return Vector2.Max(camera.WorldToScreenPoint(new Vector3(size.x, 0, size.y)),
               Vector2.Max(camera.WorldToScreenPoint(new Vector3(-size.x, 0, size.y)),
               Vector2.Max(camera.WorldToScreenPoint(new Vector3(size.x, 0, -size.y)),
                           camera.WorldToScreenPoint(new Vector3(-size.x, 0, -size.y))))) - center;
    }

    // Smoothly adapt each position calculation.
    private void AutoAdjustIfScreenSizeChanges()
    {
        if (screenSize != previousScreenSize)
        {
            if (!dragging)
            {
                scale = Mathf.Clamp(scale, minimumScale, maximumScale);
                offset += GetOverlap(Vector2.zero, scale / zoom);
                StopMovement();
            }

            previousScreenSize = screenSize;
        }
    }

    // Zoom in or out with the scroll wheel.
    private void OnScroll(float scrollDelta)
    {
        if(!interactable) return;

        if (dragging) return;
        if (scrollDelta > 0 != scaleDelta > 1) scaleDelta = 1;

        var deltaDelta = Mathf.Pow(1 + scrollSensitivity, Mathf.Abs(scrollDelta));
        if (scrollDelta > 0) scaleDelta *= deltaDelta;
        else scaleDelta /= deltaDelta;

        scaleDelta = Mathf.Clamp(scale * scaleDelta, minimumScale, maximumScale) / scale;

        var initialMidpoint = (offset + (Vector2)Input.mousePosition - screenCenter) / scale;
        var midpoint = (Vector2)Input.mousePosition - screenCenter;
        var targetOffset = initialMidpoint * scale * scaleDelta - midpoint;

        StopMovement();
        ClearScaleTween();
        ClearScaleDeltaTween();
        ClearOffsetTween();

        SetScaleTween(DOTween.To(() => scale, x => scale = x, scale * scaleDelta, scrollDuration).SetEase(Ease.OutCubic));
        SetScaleDeltaTween(DOTween.To(() => scaleDelta, x => scaleDelta = x, 1, scrollDuration).SetEase(Ease.OutCubic));
        SetOffsetTween(DOTween.To(() => offset, x => offset = x, targetOffset + GetOverlap(targetOffset - offset, scaleDelta), scrollDuration).SetEase(Ease.OutCubic));
    }
}
