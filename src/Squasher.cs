/*
 * Squashes a piece while the left pointer is held on it. On pointer down, the screen point is
 * turned into a tile by casting a ray onto a plane just above the level container, and the first
 * active piece on that tile that is neither Track nor Wormhole is flattened. Pointer up or
 * disabling restores its scale. Each squash and unsquash raises an event with the piece's
 * transform and then plays a default clip, unless a listener calls CancelDefaultSounds during that
 * event.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Level))]
public class Squasher : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [Serializable]
    public class SquashEvent : UnityEvent<Transform> {}

    public Sounds sounds;
    public AudioSource audio;
    public float squashScale = 0.8f;
    public SquashEvent onSquash = new SquashEvent();
    public SquashEvent onUnsquash = new SquashEvent();

    Level level;
    Transform squashed;
    Vector3 scale;
    bool cancelDefaultSounds;

    public bool IsSquashing
    {
        get { return squashed != null; }
    }

    void Awake()
    {
        level = GetComponent<Level>();
        if (!audio)
            audio = GetComponent<AudioSource>();
    }

    void OnDisable()
    {
        Unsquash();
    }

    // A listener of onSquash or onUnsquash plays its own sound instead.
    public void CancelDefaultSounds()
    {
        cancelDefaultSounds = true;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // While a piece is already squashed, new presses are ignored, so only one piece is
        // flattened at a time.
        if (eventData.button != PointerEventData.InputButton.Left || squashed)
            return;

        Vector2i tile = Vector2i.FromVector3(ScreenToLevel(eventData.position));
        foreach (Piece piece in level.Pieces)
        {
            if (piece && piece.position == tile && piece.gameObject.activeInHierarchy && !(piece is Track) && !(piece is Wormhole))
            {
                squashed = piece.transform;
                // The saved scale lets Unsquash restore it exactly; with squashScale 0.8, a height
                // of 1 becomes 0.8.
                scale = squashed.localScale;
                squashed.localScale = new Vector3(scale.x, scale.y * squashScale, scale.z);
                Raise(onSquash, sounds.piece_squash);
                return;
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
            Unsquash();
    }

    void Unsquash()
    {
        if (squashed)
        {
            squashed.localScale = scale;
            Raise(onUnsquash, sounds.piece_unsquash);
        }
        // Cleared even when the piece was destroyed, so IsSquashing turns false.
        squashed = null;
    }

    void Raise(SquashEvent squashEvent, AudioClip clip)
    {
        // Reset before each event, so a cancel only affects the event being raised.
        cancelDefaultSounds = false;
        squashEvent.Invoke(squashed);
        if (!cancelDefaultSounds)
            sounds.Play(clip, audio);
    }

    Vector3 ScreenToLevel(Vector3 screen)
    {
        Transform container = level.container;
        Ray ray = Camera.main.ScreenPointToRay(screen);

        // A plane parallel to the container and raised slightly above its origin.
        Plane plane = new Plane(container.up, container.position + new Vector3(0, 0.3f, 0));
        float dist;
        if (plane.Raycast(ray, out dist))
            return container.InverseTransformPoint(ray.GetPoint(dist));
        // When the ray misses the plane, the raw screen point is returned and rounded into a tile.
        return screen;
    }
}
