/*
 * Turns mouse, touch and keyboard input into track edits on a Level's tile grid, covering drawing
 * new links, erasing them and joining onto existing track. Pointer events start a gesture in
 * OnPointerDown, which picks a starting tile and a BuildMode. OnDrag and the per-frame edge scroll
 * in Update then feed pointer positions through UpdateDrawing, which routes by mode to
 * UpdateDrawingTowards, UpdateDrawingRemoveFromMiddle or UpdateDraggingElsewhere. All of these end
 * in single-tile steps made by UpdateDrawingTo. OnPointerUp cleans up dangling links and commits
 * an undo group. When no gesture is running, Update walks from the locomotive to the first loose
 * end and lets arrow keys extend or cut track there.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

/// <summary>
/// Level is required on the same object, so the GetComponent call in Start finds it. Squasher is
/// fetched there too but is not required.
/// </summary>
[RequireComponent(typeof(Level))]
public class Build : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// True while a pointer gesture holds any mode other than None; keyboard steering and mouse
    /// hover in Update run only while this is false.
    /// </summary>
    public bool Building { get { return mode != BuildMode.None; } }
    public bool FingerIsDown { get { return down; } }
    /// <summary>
    /// Grid tile the current edit acts on; every drawing step reads and moves this one position.
    /// </summary>
    public Vector2i ActiveTrack { get { return activeTrack; } }

    /// <summary>
    /// Marker shown over activeTrack while drawing and over the hovered track with a mouse; its
    /// material's _Alpha switches between the hover and down values below.
    /// </summary>
    public GameObject activeTileIndicator;
    public Material activeTileIndicatorMaterial;
    [Range(0f, 1f)]
    public float activeTileIndicatorHoverAlpha;
    [Range(0f, 1f)]
    public float activeTileIndicatorDownAlpha;
    public float activeTileIndicatorFadeDuration;

    /// <summary>
    /// Real-time seconds of inactivity before an undo group is pushed during a drag, or progress is
    /// saved after a keyboard edit. The coroutines that wait on them are restarted on each edit.
    /// </summary>
    public float pushUndoGroupIfIdleDelay;
    public float saveProgressIfIdleDelay;

    AutoSizeCamera autoSize;
    Level level;
    Squasher squasher;

    /// <summary>
    /// mode selects how pointer movement is read; normalBuildMode is the mode used for ordinary
    /// drawing and is set to Detect in Start.
    /// </summary>
    BuildMode mode;
    BuildMode normalBuildMode;
    /// <summary>
    /// down guards against a second press, moved marks that the gesture changed a tile, and
    /// hasDrawn marks that at least one Connect succeeded in this gesture.
    /// </summary>
    bool down;
    bool moved;
    bool hasDrawn;
    /// <summary>
    /// Only events from the pointer that began the gesture are acted on.
    /// </summary>
    int pointerId;
    float touchStartTime;

    /// <summary>
    /// Remembers the last join onto existing track so that dragging straight back undoes it. (1000,
    /// 1000) marks "no join", and a zero joinDeleted means no link was removed to make the join.
    /// </summary>
    Vector2i joinedTo;
    Vector2i joinedFrom;
    Vector2i joinDeleted;

    Vector2i activeTrack;
    Vector2i touchStarted;
    /// <summary>
    /// Pointer-to-tile-centre offset captured at press on touch input, so a finger does not have to
    /// sit on the tile centre to drag from it.
    /// </summary>
    Vector3 offset;
    Vector2 touchStartScreenPosition;

    Vector2 lastScreenPosition;
    Vector3 lastWorldPosition;
    Vector3 thisFrameMouseWorldPosition;
    /// <summary>
    /// Direction of the last successful step. It steers edge scrolling and decides which way a
    /// crossing may be passed.
    /// </summary>
    Vector2i lastDragDirection;

    /// <summary>
    /// Shared by keyboard repeat throttling and by the stillness timer of DraggingElsewhere.
    /// </summary>
    float lastMoveTime;
    Vector3 lastStillWorldPosition;

    /// <summary>
    /// Time of the last erased link; 0 means none. Several rules in UpdateDrawingTo look at whether
    /// it was less than 0.25 s ago.
    /// </summary>
    float lastDeletion;
    Vector2i lastDeletionPosition;
    Vector2i lastDeletionDirection;

    /// <summary>
    /// Shader property id cached in OnEnable so SetFloat does not look the name up each call.
    /// </summary>
    private int _Alpha;

    /// <summary>
    /// Starts each enable with no press recorded and, when a mouse is present, the indicator at
    /// hover transparency.
    /// </summary>
    void OnEnable()
    {
        down = false;
        _Alpha = Shader.PropertyToID("_Alpha");
        if (Input.mousePresent)
        {
            activeTileIndicatorMaterial.SetFloat(_Alpha, activeTileIndicatorHoverAlpha);
        }
    }

    /// <summary>
    /// Stopping by name only affects a coroutine started by name, which is how
    /// FadeActiveTileIndicator is started. Alpha is then left fully opaque.
    /// </summary>
    void OnDisable()
    {
        if (Input.mousePresent)
        {
            StopCoroutine("FadeActiveTileIndicator");
            activeTileIndicatorMaterial.SetFloat(_Alpha, 1);
        }
    }

    /// <summary>
    /// Caches the camera controller and sibling components. It begins with no gesture and the
    /// indicator hidden.
    /// </summary>
    void Start()
    {
        autoSize = FindObjectOfType<AutoSizeCamera>();
        level = GetComponent<Level>();
        mode = BuildMode.None;
        offset = Vector3.zero;
        squasher = GetComponent<Squasher>();
        HideActivateTileIndicator();
        normalBuildMode = BuildMode.Detect;
    }

    void Update()
    {
        // Idle branch: no gesture, so the keyboard controls the loose end reached from the
        // locomotive.
        if (mode == BuildMode.None)
        {
            Track t;
            Vector2i direction;
            Vector2i locked;
            locked = new Vector2i();

            // Keeps the current activeTrack while it is still a Partial track, so the walk below
            // only reruns after that end is completed or removed.
            t = GetTrack(activeTrack);
            if (t == null || t.type != TrackType.Partial)
            {
                Locomotive loco = level.GetPiece<Locomotive>();
                direction = loco.direction;
                // Starts two tiles ahead of the locomotive in its facing direction and follows
                // links. The 1000-step cap stops the walk on a closed loop.
                activeTrack = loco.position + direction + direction;
                for (int i = 0; i < 1000; ++i)
                {
                    t = GetTrack(activeTrack);
                    if (!t)
                    {
                        // A missing track may be a wormhole. The walk continues one tile past its
                        // twin in the same direction and stops if nothing is there either.
                        Wormhole wormhole = level.GetPieceAt<Wormhole>(activeTrack);
                        if (!wormhole)
                            break;

                        activeTrack = wormhole.Twin.position + direction;
                        t = GetTrack(activeTrack);
                        if (!t)
                            break;
                    }

                    // Crossings are passed straight through, so the walk skips one more tile along
                    // the same direction.
                    if (t.type == TrackType.Crossing)
                    {
                        activeTrack += direction;
                        t = GetTrack(activeTrack);
                        if (!t)
                            break;
                    }

                    // Stops on the first loose end. Hitting a locked piece records the direction
                    // it was entered from, so the keys can then only cut back from it.
                    if (t.type == TrackType.Partial)
                        break;
                    if (t.locked)
                    {
                        locked = direction;
                        break;
                    }

                    // Leaves the piece by its other link; the entry side is -direction.
                    direction = t.GetOtherConnection(-direction);
                    activeTrack += direction;
                }
            }

            // A fresh press on one axis zeroes the other, so only that axis moves this frame.
            // Holding a key otherwise repeats at most every 0.1 s.
            float h = Input.GetAxis("Horizontal");
            float v = Input.GetAxis("Vertical");
            if (Input.GetButtonDown("Horizontal"))
                v = 0;
            if (Input.GetButtonDown("Vertical"))
                h = 0;
            if (Time.realtimeSinceStartup - lastMoveTime < 0.1f && !Input.GetButtonDown("Horizontal") && !Input.GetButtonDown("Vertical"))
            {
                h = 0;
                v = 0;
            }
            direction = new Vector2i();

            // Each axis snaps to -1, 0 or 1 past a 0.5 dead zone, so holding two keys can give a
            // diagonal, which UpdateDrawingTowards splits into cardinal steps.
            if (h < -0.5)
                direction.x = -1;
            else if (h > 0.5)
                direction.x = 1;

            if (v < -0.5)
                direction.y = -1;
            else if (v > 0.5)
                direction.y = 1;

            if (direction != Vector2i.zero)
            {
                // The level's yaw rounded to whole quarter turns goes to Rotate, so key directions
                // follow the rotated board.
                int angle = Mathf.RoundToInt(level.transform.eulerAngles.y / 90f);
                direction = direction.Rotate(angle);

                lastMoveTime = Time.realtimeSinceStartup;

                // Path ended at a locked piece. The code steps back to the last free tile, and
                // pressing away from the lock or along that tile's other link erases the link on
                // that side.
                if (locked != Vector2i.zero)
                {
                    activeTrack -= locked;
                    t = GetTrack(activeTrack);
                    Vector2i otherDirection = t.GetOtherConnection(locked);
                    if (direction == -locked || direction == otherDirection)
                    {
                        level.Disconnect(activeTrack, otherDirection);
                        activeTrack += otherDirection;
                        lastDeletion = Time.realtimeSinceStartup;
                        lastDeletionDirection = otherDirection;
                    }
                }
                else
                {
                    // Draws one step toward the neighbouring tile. It then pushes the undo group
                    // at once and restarts the idle save timer.
                    UpdateDrawingTowards(activeTrack + direction);

                    level.PushUndoGroup();
                    StopCoroutine("SaveProgressIfIdle");
                    StartCoroutine("SaveProgressIfIdle");

                    t = GetTrack(activeTrack);
                    // If the step closed the loose end, the next key repeat is held back an extra
                    // 0.5 s so one held key does not run straight into the next segment.
                    if (t && t.type != TrackType.Partial && t.type != TrackType.Crossing)
                        lastMoveTime += 0.5f;

                    mode = BuildMode.None;
                }
            }

            // Hover feedback only while the button is up; during a press the gesture code owns the
            // indicator.
            if (Input.mousePresent)
            {
                if (!Input.GetMouseButton(0))
                {
                    Vector2i mouse = Vector2i.FromVector3(ScreenToLevel(Input.mousePosition));
                    if (GetTrack(mouse))
                    {
                        MoveActiveTileIndicatorTo(mouse);
                    }
                    else
                    {
                        HideActivateTileIndicator();
                    }
                }
            }
        }
        else
        {
            // A second finger before any tile changed turns the gesture into a camera drag instead
            // of drawing.
            if (Input.touchCount > 1 && !moved)
            {
                mode = BuildMode.None;
                HideActivateTileIndicator();
                autoSize.StartLateDrag();
            }
            else
            {
                // Edge scrolling: when the loose end being drawn is near the screen border, the
                // camera pans so drawing can continue off screen.
                Track t = GetTrack(activeTrack);
                if (t && t.type == TrackType.Partial)
                {
                    Vector2i direction = lastDragDirection;
                    float expand = 0.5f;
                    // Probes 1.5 tiles ahead when the next step would continue along the piece's
                    // direction or could connect, and only 0.5 tiles otherwise.
                    if (direction == t.direction || level.CouldConnect(activeTrack, activeTrack + direction))
                        expand = 1.5f;

                    // side is the drag direction passed through Rotate(1). The two probes sit half
                    // a tile either way along it, and panning is skipped only when both land
                    // inside the screen.
                    Vector2i side = direction.Rotate(1);
                    Vector3 endPosition = t.position.ToVector3() + direction.ToVector3() * expand + side.ToVector3() * 0.5f;
                    Vector3 wp = Camera.main.WorldToScreenPoint(level.container.TransformPoint(endPosition));
                    if (wp.x >= 0 && wp.y >= 0 && wp.x < Screen.width && wp.y < Screen.height)
                    {
                        endPosition = t.position.ToVector3() + direction.ToVector3() * expand - side.ToVector3() * 0.5f;
                        wp = Camera.main.WorldToScreenPoint(level.container.TransformPoint(endPosition));
                        if (wp.x >= 0 && wp.y >= 0 && wp.x < Screen.width && wp.y < Screen.height)
                            return;
                    }

                    // Converts one grid step into a camera-space screen direction and pans along
                    // it.
                    Vector3 worldMovement = level.container.TransformVector(direction.ToVector3());
                    Vector2 screenMovement = Camera.main.worldToCameraMatrix.MultiplyVector(worldMovement);
                    screenMovement.Normalize();

                    float diag = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height);
                    // Speed is 0.1 screen diagonals per real second, scaled by the camera's Scale.
                    // A 1920x1080 screen (diagonal about 2203) pans about 220 units times Scale
                    // per second.
                    autoSize.Offset += screenMovement * Time.unscaledDeltaTime * autoSize.Scale * diag * 0.1f;
                    // Redraws from the last pointer position because panning moved the level under
                    // a pointer that may be standing still.
                    UpdateDrawing(ScreenToLevel(lastScreenPosition));
                }
            }
        }
    }

    /// <summary>
    /// Drag events only matter for a left-button gesture that OnPointerDown accepted. Squashing is
    /// switched off for its duration and turned back on in OnPointerUp.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        if (eventData.pointerId != pointerId)
            return;

        if (mode == BuildMode.None)
            return;

        squasher.enabled = false;
    }

    /// <summary>
    /// Same filters as OnBeginDrag. The converted position is also stored for UpdateDrawingTo's
    /// wormhole handling.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        if (eventData.pointerId != pointerId)
            return;

        if (mode == BuildMode.None)
            return;

        lastScreenPosition = eventData.position;
        thisFrameMouseWorldPosition = ScreenToLevel(eventData.position);
        UpdateDrawing(thisFrameMouseWorldPosition);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Starts a gesture. It resolves the pressed tile, possibly moving to a nearby track, and
    /// chooses the starting mode from what lies there.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        // Ignores extra presses while one is held, which keeps pointerId fixed for the gesture.
        if (down)
            return;

        down = true;
        hasDrawn = false;

        pointerId = eventData.pointerId;
        lastScreenPosition = eventData.pressPosition;
        touchStartScreenPosition = lastScreenPosition;
        Vector3 mousePosition = ScreenToLevel(eventData.pressPosition);

        Vector2i touch = Vector2i.FromVector3(mousePosition);
        Track t = GetTrack(touch);
        bool valid = false;

        lastWorldPosition = mousePosition;
        lastDragDirection = new Vector2i();
        // Resets join, deletion and drag memory so rules from the previous gesture cannot fire.
        joinedTo = joinedFrom = new Vector2i(1000, 1000);
        joinDeleted = new Vector2i();
        lastDeletionDirection = new Vector2i();
        lastDeletionPosition = new Vector2i();

        touchStarted = touch;
        touchStartTime = Time.realtimeSinceStartup;
        // Zero touches means mouse input: mouse drags snap to the tile under the cursor. Touch
        // input keeps the finger's offset inside the tile.
        if (Input.touchCount == 0)
        {
            offset = Vector3.zero;

            if (t)
            {
                valid = true;
            }
        }
        else
        {
            if (t)
            {
                offset = mousePosition - touch.ToVector3();
                valid = true;
            }
        }

        // A wormhole tile is always a valid start, even without track on it.
        Wormhole wormhole = level.GetPieceAt<Wormhole>(touch);
        if (wormhole)
            valid = true;

        // Snapping: on empty ground, or when a finger lands on a non-loose track, the code looks
        // for a nearby loose end. Diagonal neighbours count only on empty ground.
        if (!t && !wormhole || (t && t.type != TrackType.Partial && Input.touchCount != 0))
        {
            bool checkDiagonals = !t && !wormhole;
            Track other = GetClosestTrack(mousePosition, touch, checkDiagonals, TrackType.Partial);
            if (other)
            {
                // The snap is skipped when that loose end's direction points at the pressed tile.
                // Otherwise drawing starts from it with no offset.
                if (other.direction != touch - other.position)
                {
                    t = other;
                    touch = t.position;
                    touchStarted = touch;
                    offset = Vector3.zero;
                    valid = true;
                    wormhole = null;
                }
            }
            else if (!t && !wormhole)
            {
                // With nothing at all under the press, any cardinal neighbour within reach is used
                // instead, keeping the press offset relative to it.
                other = GetClosestTrack(mousePosition, touch, false);
                if (other)
                {
                    t = other;
                    touch = t.position;
                    touchStarted = touch;
                    offset = mousePosition - other.position.ToVector3();
                    valid = true;
                    wormhole = null;
                }
            }
        }

        activeTrack = touch;
        if (valid)
        {
            // Wormholes, crossings and the middle of unlocked track are all grabbed for cutting;
            // empty tiles and loose ends start normal drawing.
            if (wormhole)
            {
                mode = BuildMode.RemovingFromMiddle;
            }
            else if (!t || t.type == TrackType.Partial)
            {
                mode = normalBuildMode;
            }
            else if (t.type == TrackType.Crossing)
            {
                mode = BuildMode.RemovingFromMiddle;
            }
            else if (t.locked)
            {
                // Pressing locked track searches up to 5 tiles along each of its links for the
                // first unlocked piece and moves the gesture there.
                Vector2i position = activeTrack;
                Vector2i direction = new Vector2i();
                foreach (Vector2i connection in t.Connections)
                {
                    position = activeTrack;
                    direction = connection;
                    for (int j = 0; j < 5; ++j)
                    {
                        position += direction;
                        Track tt = GetTrack(position);
                        if (!tt)
                            break;
                        if (!tt.locked)
                        {
                            activeTrack = position;
                            t = tt;
                            break;
                        }
                    }
                    if (!t.locked)
                        break;
                }
                // The gesture then restarts from that piece: Detect for a loose end, otherwise
                // relative dragging. If nothing unlocked was found, t is still the locked track
                // and DraggingElsewhere is used.
                touchStarted = activeTrack;
                mode = t.type == TrackType.Partial ? BuildMode.Detect : BuildMode.DraggingElsewhere;
            }
            else
            {
                mode = BuildMode.RemovingFromMiddle;
            }
            // The camera is frozen while drawing and released in OnPointerUp.
            autoSize.StopMovement();
            autoSize.interactable = false;
            moved = false;

            // The indicator is placed after end of frame, and only if Squasher has not started
            // squashing by then.
            StartCoroutine("ShowActiveTileIndicatorIfNotSquashing");

            if (Input.mousePresent)
            {
                StopCoroutine("FadeActiveTileIndicator");
                activeTileIndicatorMaterial.SetFloat(_Alpha, activeTileIndicatorDownAlpha);
            }
        }
        else
        {
            // A press with nothing usable nearby does nothing until release.
            mode = BuildMode.None;
            HideActivateTileIndicator();
        }
    }

    /// <summary>
    /// Runs once. OnPointerUp stops it by name in case release comes first.
    /// </summary>
    IEnumerator ShowActiveTileIndicatorIfNotSquashing()
    {
        yield return new WaitForEndOfFrame();
        if (!squasher.IsSquashing)
        {
            MoveActiveTileIndicatorTo(activeTrack);
        }
    }

    /// <summary>
    /// Ends the gesture for the pointer that began it, then commits the edit.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        if (!down)
            return;

        if (eventData.pointerId != pointerId)
            return;

        // Flick: a release within 0.75 s that moved no tile, but travelled more than 0.03 inch,
        // draws one tile toward the swipe. At 160 dpi the threshold is 4.8 pixels.
        if (!moved)
        {
            if (Time.realtimeSinceStartup - touchStartTime < 0.75f)
            {
                if (mode != BuildMode.None)
                {
                    Vector2 screenDelta = (eventData.position - touchStartScreenPosition);
                    double thresholdScreen = 0.03 * Screen.dpi;
                    if (screenDelta.sqrMagnitude > thresholdScreen * thresholdScreen)
                    {
                        Vector3 worldDelta = ScreenToLevel(eventData.position) - ScreenToLevel(touchStartScreenPosition);
                        UpdateDrawingTo(activeTrack + GetClosestDirection(worldDelta));
                    }
                }
            }
        }

        // If the loose end left behind links to another loose end, the link is removed. This
        // applies when the other end is adjacent, beyond a wormhole, or across a crossing, where
        // both crossing sides are cut.
        Track t = GetTrack(activeTrack);
        if (t && t.type == TrackType.Partial)
        {
            Track other = GetTrack(activeTrack + t.direction);
            if (!other)
            {
                Wormhole wormhole = level.GetPieceAt<Wormhole>(activeTrack + t.direction);
                if (wormhole)
                {
                    Track twin = GetTrack(wormhole.Twin.position + t.direction);
                    if (twin && twin.type == TrackType.Partial)
                    {
                        level.Disconnect(activeTrack, t.direction);
                    }
                }
            }
            else if (other.type == TrackType.Partial)
            {
                level.Disconnect(activeTrack, t.direction);
            }
            else if (other.type == TrackType.Crossing)
            {
                Track twin = GetTrack(other.position + t.direction);
                if (twin && twin.type == TrackType.Partial)
                {
                    level.Disconnect(other.position, t.direction);
                    level.Disconnect(other.position, -t.direction);
                }
            }
        }

        // Resets state and restores the hover fade, the camera and squashing.
        down = false;
        mode = BuildMode.None;

        StopCoroutine("ShowActiveTileIndicatorIfNotSquashing");
        HideActivateTileIndicator();

        if (Input.mousePresent)
        {
            StartCoroutine("FadeActiveTileIndicator");
        }

        autoSize.interactable = true;
        squasher.enabled = true;

        // The idle timer is cancelled because the group is pushed now. Progress is saved only when
        // PushUndoGroup reports a new group.
        StopCoroutine("PushUndoGroupIfIdle");
        if (level.PushUndoGroup())
        {
            level.SaveProgress();
        }
    }

    /// <summary>
    /// Every track lookup in this class goes through here, so a tile that holds no Track reads as
    /// null.
    /// </summary>
    public Track GetTrack(Vector2i p)
    {
        return level.GetPieceAt<Track>(p);
    }

    /// <summary>
    /// Finds the neighbour track (4 or 8 around tile, optionally only of one type) that the pointer
    /// is nearest. The pointer must also be within 0.3 inch on screen of the shared edge.
    /// </summary>
    Track GetClosestTrack(Vector3 position, Vector2i tile, bool checkDiagonals, TrackType? type = null)
    {
        Track result = null;

        float best = 10000;
        Vector2i p = new Vector2i(0, 0);
        for (int dx = -1; dx <= 1; ++dx)
        {
            for (int dy = -1; dy <= 1; ++dy)
            {
                if (dy == 0 && dx == 0)
                    continue;

                // Without diagonals only the four cardinal neighbours are tested.
                if (!checkDiagonals && dy != 0 && dx != 0)
                    continue;

                p.x = tile.x + dx;
                p.y = tile.y + dy;

                Track t = GetTrack(p);
                if (!t)
                    continue;
                if (type.HasValue && t.type != type)
                    continue;

                // Distance is measured only along the offset axes, with the level z axis taken as
                // negative grid y. Pointer x=2.4 against neighbour column 3 gives cdx=-0.6,
                // contributing 0.36.
                float cdx = (position.x - p.x) * dx;
                float cdy = (-position.z - p.y) * dy;

                float distance = cdx * cdx + cdy * cdy;

                // Strictly smaller wins, so on a tie the first neighbour scanned (lowest dx, then
                // dy) is kept.
                if (distance >= best)
                    continue;

                // v is the midpoint of the edge between the two tiles, slid along that edge to the
                // pointer's coordinate. The screen test then measures only the pointer's distance
                // across the edge.
                Vector2i diff = tile - t.position;
                Vector3 v = t.position.ToVector3() + diff.ToVector3() * 0.5f;
                if (diff.x == 0)
                    v.x = position.x;
                else if (diff.y == 0)
                    v.z = position.z;

                Vector2 screenOffset = LevelToScreen(position) - LevelToScreen(v);
                float inches = screenOffset.magnitude / Screen.dpi;

                // Neighbours farther than 0.3 inch on screen are skipped whatever their grid
                // distance.
                if (inches >= 0.3f)
                    continue;

                best = distance;
                result = t;
            }
        }
        return result;
    }

    /// <summary>
    /// Routes the pointer position of this frame to the handler for the current mode. It ends the
    /// gesture when the resulting activeTrack is neither track nor wormhole.
    /// </summary>
    void UpdateDrawing(Vector3 mousePosition)
    {
        if (mode == BuildMode.DraggingElsewhere)
        {
            UpdateDraggingElsewhere(mousePosition);

            if (mode != BuildMode.None && (GetTrack(activeTrack) || level.GetPieceAt<Wormhole>(activeTrack)))
            {
                MoveActiveTileIndicatorTo(activeTrack);
            }
            else
            {
                HideActivateTileIndicator();
                mode = BuildMode.None;
            }
            return;
        }

        // Subtracting the press offset and clamping to the level's Left/Right and Top/Bottom keeps
        // targets on the board.
        Vector2i mousePositionTile = Vector2i.FromVector3(mousePosition - offset);
        mousePositionTile.x = Mathf.Clamp(mousePositionTile.x, level.Left, level.Right);
        mousePositionTile.y = Mathf.Clamp(mousePositionTile.y, level.Top, level.Bottom);

        // Nothing happens until the pointer reaches a different tile. The first change marks the
        // gesture as moved, which cancels flick and multi-touch handling.
        if (activeTrack == mousePositionTile)
            return;

        moved = true;

        IEnumerable<Vector2i> path = null;
        Track t = GetTrack(activeTrack);
        if (t && t.type == TrackType.Partial)
        {
            path = level.FindPath(activeTrack, mousePositionTile, 3);
        }

        if (path != null)
        {
            Track final = GetTrack(mousePositionTile);
            if (final && final.type == TrackType.Crossing)
            {
                path = null;
            }
        }

        // RemovingFromMiddle reads the raw position for its direction. Other modes draw a line of
        // steps toward the target tile.
        if (mode == BuildMode.RemovingFromMiddle)
        {
            UpdateDrawingRemoveFromMiddle(mousePosition);
        }
        else
        {
            UpdateDrawingTowards(mousePositionTile);
        }

        if (mode != BuildMode.None && (GetTrack(activeTrack) || level.GetPieceAt<Wormhole>(activeTrack)))
        {
            MoveActiveTileIndicatorTo(activeTrack);

            // Each change restarts the idle timer, so an undo group is pushed only after
            // pushUndoGroupIfIdleDelay seconds without edits.
            StopCoroutine("PushUndoGroupIfIdle");
            StartCoroutine("PushUndoGroupIfIdle");
        }
        else
        {
            HideActivateTileIndicator();
            mode = BuildMode.None;
        }
    }

    /// <summary>
    /// Relative dragging: the pointer's offset from the last step position, not the tile under it,
    /// moves activeTrack one tile at a time.
    /// </summary>
    void UpdateDraggingElsewhere(Vector3 mousePosition)
    {
        Vector3 delta = mousePosition - lastWorldPosition;

        // Repeating the last direction needs a full tile of movement; turning needs only 0.6. A
        // drift of 0.7 to the side turns, while 0.7 straight on does not step.
        double threshold = 0.6;
        Vector2i closest = GetClosestDirection(delta);
        if (closest == lastDragDirection)
            threshold = 1;

        // Compares per axis, so whichever axis passes the threshold first triggers a step toward
        // the dominant axis's direction.
        if (delta.x <= -threshold || delta.x >= threshold || delta.z <= -threshold || delta.z >= threshold)
        {
            moved = true;

            lastMoveTime = Time.realtimeSinceStartup;
            lastStillWorldPosition = mousePosition;
            lastWorldPosition = mousePosition;
            UpdateDrawingTo(activeTrack + closest);
            return;
        }

        // After 0.25 s with the pointer within 0.1 units of one spot, moved is cleared and the
        // start time and point are reset there. A quick swipe from that point then counts as a
        // flick on release.
        if (moved)
        {
            if ((mousePosition - lastStillWorldPosition).sqrMagnitude > 0.01)
            {
                lastStillWorldPosition = mousePosition;
                lastMoveTime = Time.realtimeSinceStartup;
            }
            else
            {
                if (Time.realtimeSinceStartup - lastMoveTime > 0.25f)
                {
                    moved = false;
                    lastWorldPosition = mousePosition;
                    touchStartTime = Time.realtimeSinceStartup;
                    touchStartScreenPosition = LevelToScreen(mousePosition);
                }
            }
        }
    }

    /// <summary>
    /// Makes one cardinal step from activeTrack to `to`, drawing, erasing or joining as the pieces
    /// require. Returns false when the step is refused. Every other drawing method depends on it.
    /// </summary>
    bool UpdateDrawingTo(Vector2i to)
    {
        Vector2i direction = to - activeTrack;
        // Only single cardinal steps are accepted; diagonals and longer jumps fail.
        if (!direction.IsCardinal())
            return false;

        Track track = GetTrack(activeTrack);
        if (!track)
            return false;

        if (track.type == TrackType.Partial)
        {
            // Moving along the loose end's own link direction runs back over drawn track, which
            // erases it.
            if (direction == track.direction)
            {
                Track next = GetTrack(activeTrack + track.direction);
                if (next && next.type == TrackType.Crossing)
                {
                    Track twin = GetTrack(next.position + track.direction);
                    // A crossing ahead is cut on both sides when a loose end waits beyond it, or
                    // when the keyboard drives the edit (mode None). Otherwise the crossing is
                    // recorded as a join and the step moves onto it.
                    if (twin && twin.type == TrackType.Partial || mode == BuildMode.None)
                    {
                        level.Disconnect(next.position, track.direction);
                        level.Disconnect(next.position, -track.direction);

                        // If the press began on that crossing, the gesture carries on cutting from
                        // there.
                        if (next.position == touchStarted)
                        {
                            mode = BuildMode.RemovingFromMiddle;
                            activeTrack = next.position;
                        }
                        else
                        {
                            mode = BuildMode.None;
                            HideActivateTileIndicator();
                        }
                        return true;
                    }
                    else
                    {
                        joinedTo = next.position;
                        joinedFrom = next.position + direction;
                        joinDeleted = new Vector2i();
                    }
                }
                else if (level.Disconnect(activeTrack, direction))
                {
                    // Removing the link into a crossing also removes the crossing's far side, so
                    // no half crossing remains. The deletion time, direction and tile feed the
                    // 0.25 s rules below.
                    track = GetTrack(activeTrack + direction);
                    if (track && track.type == TrackType.Crossing)
                    {
                        level.Disconnect(activeTrack + direction, direction);
                    }
                    lastDeletion = Time.realtimeSinceStartup;
                    lastDeletionDirection = direction;
                    lastDeletionPosition = activeTrack + direction;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Moving away from the loose end's link extends, or in some cases erases, the
                // track.
                Track opposite = GetTrack(activeTrack + direction);
                // Right after a press on a just-cut tile, stepping again in the cut direction onto
                // a loose end only moves the cursor and draws nothing.
                if (!hasDrawn && activeTrack == touchStarted && activeTrack == lastDeletionPosition && direction == lastDeletionDirection && opposite && opposite.type == TrackType.Partial)
                {
                    activeTrack += direction;
                    return true;
                }

                // Within 0.25 s of a deletion, when the previous piece's other link already points
                // in the requested direction, the step cuts the active link and that one too. It
                // then moves back onto the previous piece.
                Track third = GetTrack(activeTrack + track.direction);
                if (Time.realtimeSinceStartup - lastDeletion < 0.25 && track.direction != -direction && third && third.GetOtherConnection(-track.direction) == direction)
                {
                    // Detect mode refuses this, so the cut only applies after the first move of
                    // the gesture.
                    if (mode == BuildMode.Detect)
                        return false;

                    level.Disconnect(activeTrack, track.direction);
                    // When a crossing lies beyond the previous piece, the step instead continues
                    // along the loose end's direction.
                    Track q = GetTrack(third.position + direction);
                    if (q && q.type == TrackType.Crossing)
                    {
                        direction = track.direction;
                    }
                    else
                    {
                        level.Disconnect(third.position, direction);
                        activeTrack += track.direction;
                    }
                    lastDeletion = Time.realtimeSinceStartup;
                    lastDeletionDirection = direction;
                    lastDeletionPosition = activeTrack + direction;
                }
                else
                {
                    // Drawing straight back into a link erased less than 0.25 s ago is refused.
                    if (direction == lastDeletionDirection && Time.realtimeSinceStartup - lastDeletion < 0.25)
                        return false;

                    Vector2i target = activeTrack + direction;

                    // Across a wormhole the target is the tile past its twin. A twin whose far
                    // side is activeTrack itself is refused.
                    Wormhole wormhole = level.GetPieceAt<Wormhole>(target);
                    if (wormhole != null)
                    {
                        target = wormhole.Twin.position + direction;
                        if (target == activeTrack)
                            return false;
                    }

                    Vector2i alternate = new Vector2i();
                    // First attempt a plain Connect. The fallbacks below only run when it fails.
                    if (!level.Connect(activeTrack, direction))
                    {
                        track = GetTrack(target);
                        // Empty target: in non-Detect modes the turn is moved one tile on,
                        // continuing straight out of the loose end before turning. The first
                        // Connect is undone if the second fails.
                        if (!track)
                        {
                            if (mode == BuildMode.Detect)
                                return false;

                            track = GetTrack(activeTrack);
                            // back is the straight-ahead direction. A request along that axis
                            // cannot use the shift.
                            Vector2i back = -track.direction;
                            if (back == direction || back == -direction)
                                return false;

                            if (level.GetPieceAt<Wormhole>(activeTrack + back))
                                return false;

                            track = GetTrack(activeTrack + back);
                            if (track && track.type != TrackType.Partial)
                                return false;

                            if (!level.Connect(activeTrack + back, direction))
                                return false;
                            if (!level.Connect(activeTrack, back))
                            {
                                level.Disconnect(activeTrack + back, direction);
                                return false;
                            }
                            target += back;
                            activeTrack += back;
                        }
                        else
                        {
                            if (track.type == TrackType.Crossing)
                                return false;

                            // Occupied target: it can be rerouted only if exactly one of its two
                            // links leads to a loose end. That link is freed so the new link can
                            // take its place, and restored if Connect still fails.
                            Vector2i a = track.direction;
                            Vector2i b = track.GetOtherConnection(a);
                            Track aa = GetTrack(target + a);
                            Track bb = GetTrack(target + b);

                            if (aa && aa.type != TrackType.Partial)
                                aa = null;

                            if (bb && bb.type != TrackType.Partial)
                                bb = null;

                            if (aa && bb)
                            {
                                return false;
                            }
                            else if (aa)
                            {
                                alternate = a;
                            }
                            else if (bb)
                            {
                                alternate = b;
                            }
                            else
                            {
                                return false;
                            }

                            level.Disconnect(target, alternate);
                            if (!level.Connect(activeTrack, direction))
                            {
                                level.Connect(target, alternate);
                                return false;
                            }
                        }
                    }

                    hasDrawn = true;
                    track = GetTrack(target);
                    // Drawing into a crossing also links its far side. The crossing is recorded as
                    // the join so that backing out undoes both.
                    if (track && track.type == TrackType.Crossing)
                    {
                        if (!level.Connect(target, direction))
                        {
                            level.Disconnect(activeTrack, direction);
                            return false;
                        }

                        joinedTo = track.position;
                        joinedFrom = activeTrack;
                        joinDeleted = new Vector2i();

                        track = null;
                    }
                    // A successful draw clears the deletion timer, so the 0.25 s deletion rules
                    // stop applying.
                    lastDeletion = 0;

                    // Joining onto a complete piece records which link was freed, so retreating
                    // along the same step can restore it.
                    if (track && track.type != TrackType.Partial)
                    {
                        joinedTo = target;
                        joinedFrom = target - direction;
                        joinDeleted = alternate;
                    }
                }
            }
        }
        else
        {
            if (!track.Connected(direction))
                return false;

            // Crossings can only be left along the axis of the last step, straight through or
            // straight back.
            if (track.type == TrackType.Crossing && direction != lastDragDirection && direction != -lastDragDirection)
                return false;

            // Retreating over the last join removes it, restores any freed link and clears the
            // record. For a crossing, the link behind is cut too.
            if (activeTrack == joinedTo && activeTrack + direction == joinedFrom)
            {
                level.Disconnect(activeTrack, direction);

                if (joinDeleted.x != 0 || joinDeleted.y != 0)
                {
                    level.Connect(joinedTo, joinDeleted);
                }

                joinedTo = joinedFrom = new Vector2i(1000, 1000);
                joinDeleted = new Vector2i();

                if (track.type == TrackType.Crossing)
                {
                    level.Disconnect(activeTrack, -direction);
                }
            }
        }

        // Makes the step. A wormhole sends activeTrack past its twin.
        lastDragDirection = direction;
        Vector2i old = activeTrack;
        activeTrack += direction;
        Wormhole enteredWormhole = level.GetPieceAt<Wormhole>(activeTrack);
        if (enteredWormhole != null)
        {
            activeTrack = enteredWormhole.Twin.position + direction;
            // With no track past the twin, a gesture that began on this wormhole stays on it.
            if (!GetTrack(activeTrack) && enteredWormhole.position == touchStarted)
                activeTrack = enteredWormhole.position;

            // If the pointer is not over the tile landed on, the rest of the gesture switches to
            // relative dragging from here, or ends if it stayed on the wormhole. Otherwise it
            // keeps drawing or cutting in place.
            if (activeTrack != Vector2i.FromVector3(thisFrameMouseWorldPosition))
            {
                if (activeTrack == enteredWormhole.position)
                {
                    mode = BuildMode.None;
                }
                else
                {
                    mode = BuildMode.DraggingElsewhere;
                    moved = true;
                    lastMoveTime = Time.realtimeSinceStartup;
                    lastStillWorldPosition = lastWorldPosition = thisFrameMouseWorldPosition;
                }
            }
            else
            {
                if (activeTrack == enteredWormhole.position)
                {
                    mode = BuildMode.RemovingFromMiddle;
                }
                else
                {
                    mode = BuildMode.Detect;
                    offset = Vector3.zero;
                }
            }
        }

        // Locked pieces other than crossings cannot be entered, so the step is reverted. Landing
        // on empty ground that is not a wormhole ends the gesture.
        track = GetTrack(activeTrack);
        if (track)
        {
            if (track.locked && track.type != TrackType.Crossing)
            {
                activeTrack = old;
            }
        }
        else
        {
            if (!level.GetPieceAt<Wormhole>(activeTrack))
            {
                mode = BuildMode.None;
                HideActivateTileIndicator();
            }
        }

        // Back at the start tile, or with a locked piece straight behind the loose end, the
        // deletion timer is cleared so the 0.25 s rules cannot cut further.
        if (activeTrack == touchStarted)
        {
            lastDeletion = 0;
        }
        else if (track && track.type == TrackType.Partial)
        {
            track = GetTrack(activeTrack + track.direction);
            if (track && track.locked && track.type != TrackType.Crossing)
            {
                lastDeletion = 0;
            }
        }

        return true;
    }

    /// <summary>
    /// Cuts track grabbed in the middle: the pointer's dominant axis picks a side. A link is
    /// removed there, or the gesture switches to drawing when a loose end is already at hand.
    /// </summary>
    void UpdateDrawingRemoveFromMiddle(Vector3 mousePosition)
    {
        Track track = GetTrack(activeTrack);
        Wormhole wormhole = level.GetPieceAt<Wormhole>(activeTrack);
        // Pointer offset from the active tile centre, flattened to the board. Only the larger of x
        // and z is kept, giving a cardinal direction.
        Vector3 adjusted = mousePosition - offset - activeTrack.ToVector3();
        adjusted.y = 0;

        Vector3 delta = adjusted;
        if (Mathf.Abs(delta.x) > Mathf.Abs(delta.z))
            delta.z = 0;
        else
            delta.x = 0;

        Vector2i direction = Vector2i.FromVector3(delta.normalized);
        if (wormhole)
        {
            // Pulling the wormhole toward its own twin two tiles away ends the gesture. Otherwise
            // the neighbour is linked into the wormhole and drawing continues from it.
            Vector2i otherEnd = activeTrack + direction + direction;
            if (wormhole.Twin.position == otherEnd)
            {
                mode = BuildMode.None;
                HideActivateTileIndicator();
                return;
            }
            if (level.Connect(activeTrack + direction, -direction))
            {
                mode = normalBuildMode;
                activeTrack += direction;
                lastDragDirection = direction;
                hasDrawn = true;
                return;
            }
        }
        else
        {
            // On a crossing with no complete track on either side along the pull axis, both
            // neighbours are linked into it and drawing continues on the pulled side.
            if (track && track.type == TrackType.Crossing)
            {
                Track ahead = GetTrack(activeTrack + direction);
                Track behind = GetTrack(activeTrack - direction);
                if (ahead && ahead.type == TrackType.Partial)
                    ahead = null;
                if (behind && behind.type == TrackType.Partial)
                    behind = null;

                if (!ahead && !behind)
                {
                    level.Connect(activeTrack + direction, -direction);
                    level.Connect(activeTrack - direction, direction);
                    hasDrawn = true;
                    mode = normalBuildMode;
                    activeTrack += direction;
                    lastDragDirection = direction;
                    return;
                }
            }
        }

        // From a wormhole or crossing, a neighbour linked back that is a loose end, or that leads
        // to one, becomes the new drawing point.
        if (!track || track.type == TrackType.Crossing)
        {
            Track accross = GetTrack(activeTrack + direction);
            if (!accross || !accross.Connected(-direction))
            {
                mode = BuildMode.None;
                HideActivateTileIndicator();
                return;
            }
            if (accross.type == TrackType.Partial)
            {
                mode = normalBuildMode;
                activeTrack += direction;
                return;
            }

            Track next = GetTrack(accross.position + accross.GetOtherConnection(-direction));
            if (next && next.type == TrackType.Partial)
            {
                mode = normalBuildMode;
                activeTrack += direction;
                return;
            }
        }

        Track oldTrack = null;
        // Cuts toward the pointer when a link exists there; a wormhole cuts the neighbour's link
        // back to it.
        if (level.Disconnect(activeTrack, direction) || (wormhole && level.Disconnect(activeTrack + direction, -direction)))
        {
            oldTrack = GetTrack(activeTrack);
            Track tt = GetTrack(activeTrack + direction);
            // A cut into a crossing is undone and the crossing is entered. The mode becomes Detect
            // when a loose end is beyond it; otherwise the mode stays as it was.
            if (tt && tt.type == TrackType.Crossing)
            {
                Track inner = GetTrack(tt.position + direction);
                if (inner && inner.type == TrackType.Partial)
                {
                    level.Connect(activeTrack, direction);
                    mode = BuildMode.Detect;
                    activeTrack += direction;
                    lastDragDirection = direction;
                    return;
                }

                level.Connect(activeTrack, direction);
                activeTrack += direction;
                return;
            }
            else
            {
                // The cut is likewise undone when the far side of the neighbour is a loose end, or
                // when there is no neighbour and no wormhole. Drawing then resumes on the
                // neighbour in Detect mode.
                mode = BuildMode.Detect;
                if (tt)
                {
                    Track outer = GetTrack(tt.position + tt.GetOtherConnection(-direction));
                    if (outer && outer.type == TrackType.Partial)
                    {
                        level.Connect(activeTrack, direction);
                        mode = BuildMode.Detect;
                        activeTrack += direction;
                        return;
                    }
                }
                else
                {
                    // Cutting into a wormhole continues relatively from its twin.
                    Wormhole other = level.GetPieceAt<Wormhole>(activeTrack + direction);
                    if (other)
                    {
                        activeTrack = other.Twin.position;
                        mode = BuildMode.DraggingElsewhere;
                    }
                    else
                    {
                        level.Connect(activeTrack, direction);
                        activeTrack += direction;
                        mode = BuildMode.Detect;
                        return;
                    }
                }

                // The cut stands. A crossing also loses its opposite link, and the deletion is
                // recorded on the tile left.
                if (track && track.type == TrackType.Crossing)
                {
                    level.Disconnect(activeTrack, -direction);
                }
                lastDeletionPosition = activeTrack;
                activeTrack += direction;
                lastDeletion = Time.realtimeSinceStartup;
                lastDeletionDirection = direction;

                // oldTrack is redirected to the piece actually left behind: past the wormhole
                // twin, or past the crossing.
                if (wormhole)
                    oldTrack = GetTrack(wormhole.Twin.position - direction);
                else if (oldTrack && oldTrack.type == TrackType.Crossing)
                    oldTrack = GetTrack(oldTrack.position - direction);
            }
        }
        else
        {
            // No link toward the pointer, so one of the piece's two links is chosen to cut. In
            // order of preference: a side that is or reaches a loose end (directly, over a
            // crossing, or past a wormhole), then the shorter run to a loose end. Then come ties
            // settled by the pull direction, neighbour links and track types, and last the side
            // farther from the pointer.
            Vector2i first = track.direction;
            Vector2i second = track.GetOtherConnection(first);
            // Lengths come from CalculateTrackLength, so lower means a nearer loose end and locked
            // track counts as very far.
            int aLength = CalculateTrackLength(activeTrack, first);
            int bLength = CalculateTrackLength(activeTrack, second);
            Track back = GetTrack(activeTrack + first);
            Track forward = GetTrack(activeTrack + second);
            Vector2i choose;
            if (back && back.type == TrackType.Partial)
            {
                choose = first;
            }
            else if (forward && forward.type == TrackType.Partial)
            {
                choose = second;
            }
            else if (back && back.type == TrackType.Crossing)
            {
                Track next = GetTrack(activeTrack + first + first);
                if (next && next.type == TrackType.Partial)
                {
                    choose = first;
                }
                else
                {
                    choose = second;
                }
            }
            else if (forward && forward.type == TrackType.Crossing)
            {
                Track next = GetTrack(activeTrack + second + second);
                if (next && next.type == TrackType.Partial)
                {
                    choose = second;
                }
                else
                {
                    choose = first;
                }
            }
            else if (!back)
            {
                // A missing neighbour is assumed to be a wormhole; its twin's far side decides.
                Wormhole other = level.GetPieceAt<Wormhole>(activeTrack + first);
                Track next = GetTrack(other.Twin.position + first);
                if (next && next.type == TrackType.Partial)
                {
                    choose = first;
                }
                else
                {
                    choose = second;
                }
            }
            else if (!forward)
            {
                Wormhole other = level.GetPieceAt<Wormhole>(activeTrack + second);
                Track next = GetTrack(other.Twin.position + second);
                if (next && next.type == TrackType.Partial)
                {
                    choose = second;
                }
                else
                {
                    choose = first;
                }
            }
            else if (aLength < bLength)
            {
                choose = first;
            }
            else if (bLength < aLength)
            {
                choose = second;
            }
            else if (first == -direction)
            {
                choose = second;
            }
            else if (second == -direction)
            {
                choose = first;
            }
            else if (back.Connected(direction))
            {
                choose = second;
            }
            else if (forward.Connected(direction))
            {
                choose = first;
            }
            else if (forward.type == TrackType.Simple && back.type == TrackType.Straight)
            {
                choose = first;
            }
            else if (back.type == TrackType.Simple && forward.type == TrackType.Straight)
            {
                choose = second;
            }
            else
            {
                // Final tie: cuts the side whose half-edge centre is farther from
                // lastWorldPosition, keeping the nearer side intact.
                Vector3 firstCenter = track.position.ToVector3() + first.ToVector3() * 0.5f;
                Vector3 secondCenter = track.position.ToVector3() + second.ToVector3() * 0.5f;
                Vector3 v = lastWorldPosition - firstCenter;
                float aDistSqr = v.sqrMagnitude;
                v = lastWorldPosition - secondCenter;
                if (aDistSqr < v.sqrMagnitude)
                {
                    choose = second;
                }
                else
                {
                    choose = first;
                }
            }

            // Cuts the chosen link, together with the far crossing link when a crossing is
            // entered. It then finds the piece now dangling on that side, past a wormhole if there
            // is one.
            level.Disconnect(activeTrack, choose);
            oldTrack = GetTrack(activeTrack + choose);
            Wormhole w = level.GetPieceAt<Wormhole>(activeTrack + choose);
            if (w)
            {
                oldTrack = GetTrack(w.Twin.position + choose);
            }
            else
            {
                if (oldTrack && oldTrack.type == TrackType.Crossing)
                {
                    level.Disconnect(activeTrack + choose, choose);
                    oldTrack = GetTrack(oldTrack.position + choose);
                }
            }

            lastDeletionPosition = activeTrack;
            if (track.position != activeTrack)
            {
                activeTrack += choose;
            }

            // Switches to drawing and makes one step toward the pointer from the opened end.
            mode = BuildMode.Detect;
            lastDeletionDirection = choose;

            UpdateDrawingTo(activeTrack + direction);
        }

        // The piece left dangling is checked through its own link. A link from it to another loose
        // end, next to it, past a wormhole or across a crossing, is removed, matching the cleanup
        // in OnPointerUp.
        if (oldTrack)
        {
            direction = -oldTrack.direction;
            Track nextController = GetTrack(oldTrack.position - direction);
            if (!nextController)
            {
                Wormhole wh = level.GetPieceAt<Wormhole>(oldTrack.position - direction);
                nextController = GetTrack(wh.Twin.position - direction);
                if (nextController && nextController.type == TrackType.Partial)
                {
                    level.Disconnect(wh.Twin.position - direction, direction);
                }
            }
            else if (nextController.type == TrackType.Partial)
            {
                level.Disconnect(oldTrack.position, -direction);
            }
            else if (nextController.type == TrackType.Crossing)
            {
                Track nn = GetTrack(nextController.position - direction);
                if (nn && nn.type == TrackType.Partial)
                {
                    level.Disconnect(nextController.position, direction);
                    level.Disconnect(nextController.position, -direction);
                }
            }
        }
    }

    /// <summary>
    /// Counts steps along linked track from start. Reaching a loose end after i extra pieces
    /// returns i, so an adjacent loose end gives 0 and one a tile further gives 1. A gap returns
    /// 1000 - i, a locked crossing 1000 - i, and other locked track 2000 - i.
    /// </summary>
    int CalculateTrackLength(Vector2i start, Vector2i direction)
    {
        Vector2i p = start;
        int max = 1000;
        int oversize = 2000;
        for (int i = 0; i < max; ++i)
        {
            p += direction;
            Track t = GetTrack(p);
            if (!t)
            {
                return max - i;
            }
            if (t.locked)
            {
                if (t.type == TrackType.Crossing)
                    return max - i;
                else
                    return oversize - i;
            }
            if (t.type == TrackType.Partial)
                return i;

            // Loops back to start, or walks longer than 1000 steps, return 0.
            if (p == start)
                return 0;

            // Leaves each piece by the link opposite the one it was entered from.
            direction = t.GetOtherConnection(-direction);
        }
        return 0;
    }

    /// <summary>
    /// Draws from activeTrack toward target along a grid line, breaking diagonal steps into two
    /// cardinal ones. It tries a sideways step when a straight step is refused, and stops at the
    /// first failure.
    /// </summary>
    void UpdateDrawingTowards(Vector2i target)
    {
        IEnumerable<Vector2i> line = Line(activeTrack, target, false);
        Vector2i last = activeTrack;

        // When a "Swipe Tutorial" object exists, a step from (2,3) into row 4 is forced through
        // (3,3), and also (3,4) when heading for column 2.
        GameObject swipeTutorial = GameObject.Find("Swipe Tutorial");

        foreach (Vector2i p in line)
        {
            Vector2i difference = p - last;
            bool diagonal = difference.IsDiagonal();
            if (swipeTutorial && last.x == 2 && last.y == 3 && p.y == 4)
            {
                UpdateDrawingTo(new Vector2i(3, 3));
                if (p.x == 2)
                    UpdateDrawingTo(new Vector2i(3, 4));
                diagonal = false;
            }
            // check which axis is the easier to cross
            if (diagonal)
            {
                // A diagonal has two corner tiles. When both are blocked or both open, the code
                // prefers a corner already linked to last, then one that can link, then b.
                // Otherwise it takes the open one. A wormhole corner counts as blocked when
                // neither corner is.
                Vector2i a = new Vector2i(p.x, last.y);
                Vector2i b = new Vector2i(last.x, p.y);
                bool aBlocked = level.IsBlocked(a);
                bool bBlocked = level.IsBlocked(b);
                if (!aBlocked && !bBlocked && level.GetPieceAt<Wormhole>(a))
                    aBlocked = true;
                if (!aBlocked && !bBlocked && level.GetPieceAt<Wormhole>(b))
                    bBlocked = true;

                if (aBlocked == bBlocked)
                {
                    if (level.IsConnected(last, a))
                    {
                        UpdateDrawingTo(a);
                    }
                    else if (level.IsConnected(last, b))
                    {
                        UpdateDrawingTo(b);
                    }
                    else if (level.CouldConnect(last, a))
                    {
                        UpdateDrawingTo(a);
                    }
                    else
                    {
                        UpdateDrawingTo(b);
                    }
                }
                else
                {
                    if (bBlocked)
                    {
                        UpdateDrawingTo(a);
                    }
                    else
                    {
                        UpdateDrawingTo(b);
                    }
                }
            }

            // last follows activeTrack, not p, because a step can be refused, reverted or
            // teleported.
            bool result = UpdateDrawingTo(p);
            last = activeTrack;
            // After a refused straight step, turns one tile toward the target's remaining offset
            // on the other axis. Target (5,2) from (3,0) after a refused x step tries y+1.
            if (!result && !diagonal)
            {
                Vector2i outerOff = target - activeTrack;
                if (difference.x != 0 && outerOff.y != 0)
                {
                    difference.x = 0;
                    difference.y = outerOff.y <= 0 ? -1 : 1;
                }
                else if (difference.y != 0 && outerOff.x != 0)
                {
                    difference.x = outerOff.x <= 0 ? -1 : 1;
                    difference.y = 0;
                }
                else
                {
                    break;
                }

                result = UpdateDrawingTo(last + difference);
            }
            if (!result)
                break;
        }
    }

    /// <summary>
    /// Casts the screen point onto a plane parallel to the board, 0.3 world units above its origin,
    /// and returns the hit in board-local space. If the ray never meets the plane, the screen
    /// coordinates are returned unchanged.
    /// </summary>
    Vector3 ScreenToLevel(Vector3 screen)
    {
        Transform container = level.container;
        Camera cam = Camera.main;
        Ray ray = cam.ScreenPointToRay(screen);

        Plane plane = new Plane(container.up, container.position + new Vector3(0, 0.3f, 0));
        float dist;
        if (plane.Raycast(ray, out dist))
        {
            return container.InverseTransformPoint(ray.GetPoint(dist));
        }
        else
        {
            return screen;
        }
    }

    /// <summary>
    /// Board-local point to screen pixels; depth is dropped by the Vector2 conversion.
    /// </summary>
    Vector2 LevelToScreen(Vector3 p)
    {
        Camera cam = Camera.main;
        p = level.container.TransformPoint(p);
        p = cam.WorldToScreenPoint(p);
        return p;
    }

    /// <summary>
    /// Dominant axis wins and ties go to z. Positive x gives right and positive z gives up, so a
    /// zero delta yields down.
    /// </summary>
    Vector2i GetClosestDirection(Vector3 delta)
    {
        if (Mathf.Abs(delta.x) > Mathf.Abs(delta.z))
        {
            if (delta.x > 0)
                return Vector2i.right;
            else
                return Vector2i.left;
        }
        else
        {
            if (delta.z > 0)
                return Vector2i.up;
            else
                return Vector2i.down;
        }
    }

    /// <summary>
    /// Yields grid tiles from start toward end, excluding start unless asked. Consecutive tiles can
    /// be diagonal. (0,0) to (3,1) yields (1,0), (2,1), (3,1), and start equal to end yields
    /// nothing.
    /// </summary>
    static IEnumerable<Vector2i> Line(Vector2i start, Vector2i end, bool includeStart = false)
    {
        if (includeStart)
            yield return start;

        Vector2i position = start;
        int dx = Math.Abs(end.x - start.x);
        int dy = Math.Abs(end.y - start.y);
        int sx = Math.Sign(end.x - start.x);
        int sy = Math.Sign(end.y - start.y);
        bool swap = false;
        if (dy > dx)
        {
            int a = dx;
            dx = dy;
            dy = a;
            swap = true;
        }
        // Error term of an integer line walk. The axes are swapped when y is the longer one, so
        // the loop always advances along the major axis.
        int D = 2 * dy - dx;
        for (int i = 0; i < dx; i++)
        {
            // Minor-axis moves happen before the major step, giving diagonal neighbours between
            // yields.
            while (D >= 0)
            {
                D -= 2 * dx;
                if (swap)
                    position.x += sx;
                else
                    position.y += sy;
            }
            D += 2 * dy;
            if (swap)
                position.y += sy;
            else
                position.x += sx;

            yield return position;
        }
    }

    /// <summary>
    /// Hides the marker if one is assigned.
    /// </summary>
    public void HideActivateTileIndicator()
    {
        if (activeTileIndicator)
            activeTileIndicator.SetActive(false);
    }

    /// <summary>
    /// Places the marker 0.35 units above the tile in board space. It is shown only when the level
    /// reports the tile valid.
    /// </summary>
    void MoveActiveTileIndicatorTo(Vector2i position)
    {
        if (activeTileIndicator)
        {
            activeTileIndicator.transform.position = level.container.TransformPoint(position.ToVector3() + new Vector3(0, 0.35f, 0));
            activeTileIndicator.SetActive(level.IsValid(position));
        }
    }

    /// <summary>
    /// Eases alpha from the down value back to the hover value with a cubic ease-out over the fade
    /// duration, using unscaled time. A non-positive duration skips straight to the hover value.
    /// </summary>
    IEnumerator FadeActiveTileIndicator()
    {
        if (activeTileIndicatorMaterial)
        {
            float elapsed = 0;

            while (elapsed < activeTileIndicatorFadeDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(Easing.Cubic.Out(elapsed / activeTileIndicatorFadeDuration));

                activeTileIndicatorMaterial.SetFloat(_Alpha, Mathf.Lerp(activeTileIndicatorDownAlpha, activeTileIndicatorHoverAlpha, t));

                yield return null;
            }

            activeTileIndicatorMaterial.SetFloat(_Alpha, activeTileIndicatorHoverAlpha);
        }
    }

    /// <summary>
    /// Follows linked track from start in each of its link directions for up to maxLength tiles. It
    /// reports whether end is reached before a gap or a loose end.
    /// </summary>
    bool IsConnected(Vector2i start, Vector2i end, int maxLength = 1000)
    {
        Track track = GetTrack(start);
        if (!track)
            return false;

        if (start == end)
            return true;

        foreach (Vector2i direction in track.Connections)
        {
            Vector2i position = start;
            Vector2i dir = direction;
            track = GetTrack(position + dir);
            if (!track || !track.Connected(-dir))
                continue;

            for (int i = 0; i < maxLength; ++i)
            {
                position += dir;
                track = GetTrack(position);
                if (!track)
                    break;
                if (track.position == end)
                    return true;
                if (track.type == TrackType.Partial)
                    break;

                dir = track.GetOtherConnection(-dir);
            }
        }
        return false;
    }

    /// <summary>
    /// Started by name so that each edit can stop and restart it. The group is pushed only after a
    /// full idle delay with no further edits.
    /// </summary>
    IEnumerator PushUndoGroupIfIdle()
    {
        yield return new WaitForSecondsRealtime(pushUndoGroupIfIdleDelay);
        if (level.PushUndoGroup())
        {
            level.SaveProgress();
        }
    }

    /// <summary>
    /// Saves progress after a keyboard edit once saveProgressIfIdleDelay seconds pass without
    /// another; Update restarts it on each key step.
    /// </summary>
    IEnumerator SaveProgressIfIdle()
    {
        yield return new WaitForSecondsRealtime(saveProgressIfIdleDelay);
        level.SaveProgress();
    }
}
