/*
 * Models a rectangular tile grid whose pieces are gathered once from the container into a list
 * that track edits keep up to date. Awake places each piece, pairs wormholes in list order and
 * hashes the layout; Start waits for Progress to load, then swaps the unlocked tracks for those
 * saved under that hash. Connect and Disconnect change tracks through CanGain, Gain and Lose,
 * where Neighbour carries a step through a wormhole to the tile past its twin. Every change sets a
 * flag that PushUndoGroup reads and clears, and SaveProgress writes the unlocked tracks back under
 * the same hash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The level's grid: its pieces (children of the container), the track rules and the saved drawing.
public class Level : MonoBehaviour
{
    public Transform container;
    public int width;
    public int height;

    /// <summary>
    /// Built on first access and then changed in place by CreateTrack and RemoveTrack, so it must
    /// stay the same instance.
    /// </summary>
    List<Piece> pieces;
    Progress progress;
    /// <summary>
    /// Computed once in Awake, so later edits do not change the key under which progress is stored.
    /// </summary>
    string hash;
    bool changed;

    /// <summary>
    /// Bounds are inclusive: a grid 5 wide and 3 high spans x 0..4 and y 0..2.
    /// </summary>
    public int Left { get { return 0; } }
    public int Right { get { return width - 1; } }
    public int Top { get { return 0; } }
    public int Bottom { get { return height - 1; } }

    // Every piece of the level, inactive ones too.
    public List<Piece> Pieces
    {
        get
        {
            // Pieces added under the container later by other means than CreateTrack will not
            // appear here.
            if (pieces == null)
                pieces = new List<Piece>(container.GetComponentsInChildren<Piece>(true));
            return pieces;
        }
    }

    void Awake()
    {
        Wormhole first = null;
        foreach (Piece piece in Pieces)
        {
            Place(piece);
            Wormhole wormhole = piece as Wormhole;
            if (!wormhole)
                continue;
            // Wormholes pair in list order, the first with the second, the third with the fourth;
            // an odd last one gets no twin from this loop.
            if (first)
            {
                first.Twin = wormhole;
                wormhole.Twin = first;
                first = null;
            }
            else
            {
                first = wormhole;
            }
        }
        hash = ComputeHash();
    }

    void Start()
    {
        progress = FindObjectOfType<Progress>();
        if (progress)
            StartCoroutine(RestoreWhenReady());
    }

    IEnumerator RestoreWhenReady()
    {
        // Polls once a frame until the saved data is available.
        while (!progress.Loaded)
            yield return null;

        LevelState state = progress.GetLevel(hash);
        if (state == null)
            yield break;

        // A copy is iterated because RemoveTrack takes items out of Pieces.
        foreach (Piece piece in Pieces.ToArray())
        {
            Track track = piece as Track;
            // Locked tracks belong to the level's layout and stay; only the player's tracks are
            // replaced.
            if (track && !track.locked)
                RemoveTrack(track);
        }
        foreach (LevelState.TrackState track in state.tracks)
            CreateTrack(track.position, track.direction, track.type);
        // Clears any change flag set before the restore finished, so PushUndoGroup does not report
        // the restored layout as an edit.
        changed = false;
    }

    public bool IsValid(Vector2i p)
    {
        return p.x >= Left && p.x <= Right && p.y >= Top && p.y <= Bottom;
    }

    // Off the grid, or an obstacle: a piece that is no track and no wormhole on a tile without track.
    public bool IsBlocked(Vector2i p)
    {
        if (!IsValid(p))
            return true;

        bool obstacle = false;
        foreach (Piece piece in Pieces)
        {
            // Destroyed or missing pieces are skipped.
            if (!piece || piece.position != p)
                continue;
            // A track makes the tile free whatever else is on it, even if an obstacle was seen
            // earlier in the list.
            if (piece is Track)
                return false;
            // A wormhole alone does not block here; CanGain and FindPath turn such tiles away
            // separately.
            if (!(piece is Wormhole))
                obstacle = true;
        }
        return obstacle;
    }

    public T GetPieceAt<T>(Vector2i p) where T : Piece
    {
        // The first match in list order wins.
        foreach (Piece piece in Pieces)
            if (piece && piece is T && piece.position == p)
                return (T)piece;
        return null;
    }

    public T GetPiece<T>() where T : Piece
    {
        foreach (Piece piece in Pieces)
            if (piece && piece is T)
                return (T)piece;
        return null;
    }

    // Links tile p with its neighbour in direction d (through a wormhole, the tile beyond its twin).
    public bool Connect(Vector2i p, Vector2i d)
    {
        Vector2i q = Neighbour(p, d);
        // q equals p when a step loops back through a wormhole: p (2,2), right, a wormhole at
        // (3,2) twinned to (1,2) gives (2,2). Both ends are checked before either is changed, so a
        // refused link leaves nothing half made.
        if (q == p || !CanGain(p, d) || !CanGain(q, -d))
            return false;

        Gain(p, d);
        Gain(q, -d);
        return true;
    }

    public bool Disconnect(Vector2i p, Vector2i d)
    {
        Track a = GetPieceAt<Track>(p);
        Track b = GetPieceAt<Track>(Neighbour(p, d));
        // Both tracks must already link to each other, and a fixed track on either end refuses.
        if (!a || !b || !a.Connected(d) || !b.Connected(-d) || IsFixed(a) || IsFixed(b))
            return false;

        Lose(a, d);
        Lose(b, -d);
        return true;
    }

    public bool CouldConnect(Vector2i a, Vector2i b)
    {
        // Only d passing IsCardinal is accepted; the far end is found with Neighbour, so behind a
        // wormhole it is not b itself.
        Vector2i d = b - a;
        return d.IsCardinal() && CanGain(a, d) && CanGain(Neighbour(a, d), -d);
    }

    public bool IsConnected(Vector2i a, Vector2i b)
    {
        Vector2i d = b - a;
        if (!d.IsCardinal())
            return false;

        Track from = GetPieceAt<Track>(a);
        Track to = GetPieceAt<Track>(Neighbour(a, d));
        return from && to && from.Connected(d) && to.Connected(-d);
    }

    // The shortest path over free tiles from one tile to another, at most maxLength steps, or null.
    public IEnumerable<Vector2i> FindPath(Vector2i from, Vector2i to, int maxLength)
    {
        // Breadth-first search: previous is both the visited set and the back links, with from
        // linked to itself as the root.
        Dictionary<Vector2i, Vector2i> previous = new Dictionary<Vector2i, Vector2i>();
        List<Vector2i> frontier = new List<Vector2i>();
        previous[from] = from;
        frontier.Add(from);
        // Each round adds one step, so paths up to maxLength steps are found; with maxLength 0
        // only from equal to to succeeds, giving an empty list.
        for (int length = 0; length <= maxLength; ++length)
        {
            if (previous.ContainsKey(to))
            {
                List<Vector2i> path = new List<Vector2i>();
                // Walking back from to and inserting at the front yields the steps in order,
                // ending at to and leaving out from.
                for (Vector2i p = to; p != from; p = previous[p])
                    path.Insert(0, p);
                return path;
            }

            List<Vector2i> next = new List<Vector2i>();
            foreach (Vector2i p in frontier)
            {
                foreach (Vector2i d in Vector2i.fourCardinals)
                {
                    Vector2i n = p + d;
                    if (previous.ContainsKey(n) || IsBlocked(n))
                        continue;
                    // Tiles holding a track or wormhole are allowed only as the destination, and
                    // steps never jump through wormholes here.
                    if (n != to && (GetPieceAt<Track>(n) || GetPieceAt<Wormhole>(n)))
                        continue;
                    previous[n] = p;
                    next.Add(n);
                }
            }
            frontier = next;
        }
        return null;
    }

    // Closes the group of changes made since the last call; true when there were any.
    public bool PushUndoGroup()
    {
        bool result = changed;
        changed = false;
        return result;
    }

    public void SaveProgress()
    {
        // Saving before the saved data has loaded would overwrite it, so it is skipped.
        if (!progress || !progress.Loaded)
            return;

        LevelState state = new LevelState();
        state.id = progress.State.id;
        state.modified = DateTime.UtcNow;
        foreach (Piece piece in Pieces)
        {
            Track track = piece as Track;
            // Locked tracks come from the level itself and are rebuilt from it, so only the
            // player's tracks are stored.
            if (!track || track.locked)
                continue;

            LevelState.TrackState trackState = new LevelState.TrackState();
            trackState.position = track.position;
            trackState.direction = track.direction;
            trackState.type = track.type;
            state.tracks.Add(trackState);
        }
        progress.SetLevel(hash, state);
        progress.Save();
    }

    Vector2i Neighbour(Vector2i p, Vector2i d)
    {
        // Only a twinned wormhole on the next tile redirects: from (0,0) going right, a wormhole
        // at (1,0) twinned to (5,3) leads to (6,3).
        Wormhole wormhole = GetPieceAt<Wormhole>(p + d);
        if (wormhole && wormhole.Twin)
            return wormhole.Twin.position + d;
        return p + d;
    }

    // A tile can take a connection it has, or an unlocked partial can take a second one, or a free tile a new partial.
    bool CanGain(Vector2i p, Vector2i d)
    {
        Track track = GetPieceAt<Track>(p);
        // An existing link is accepted as is, and Gain then does nothing; otherwise only an
        // unlocked partial can take a second link.
        if (track)
            return track.Connected(d) || (!track.locked && track.type == TrackType.Partial);
        // An empty tile can take a new partial unless it is blocked or holds a wormhole.
        return !IsBlocked(p) && !GetPieceAt<Wormhole>(p);
    }

    void Gain(Vector2i p, Vector2i d)
    {
        Track track = GetPieceAt<Track>(p);
        if (!track)
        {
            CreateTrack(p, d, TrackType.Partial);
        }
        else if (!track.Connected(d))
        {
            Vector2i other = track.direction;
            // A second link opposite the first makes a straight; otherwise a curve, whose
            // direction is the first of the four cardinals for which the track reports both links.
            if (other == -d)
            {
                track.type = TrackType.Straight;
            }
            else
            {
                track.type = TrackType.Curved;
                foreach (Vector2i c in Vector2i.fourCardinals)
                {
                    track.direction = c;
                    if (track.Connected(other) && track.Connected(d))
                        break;
                }
            }
            // Placing again applies the new direction to the rotation.
            Place(track);
        }
        else
        {
            // The link already exists, so the change flag is left as it was.
            return;
        }
        changed = true;
    }

    // A locked track other than a crossing holds on to its neighbours (the drawn line's start stays).
    static bool IsFixed(Track track)
    {
        // Locked crossings can still be unlinked, but Lose leaves their shape alone.
        return track.locked && track.type != TrackType.Crossing;
    }

    void Lose(Track track, Vector2i d)
    {
        // A crossing keeps all its links.
        if (track.type == TrackType.Crossing)
            return;

        if (track.type == TrackType.Partial)
        {
            // A partial losing its only link has nothing left and is removed.
            RemoveTrack(track);
        }
        else
        {
            // A straight or curve keeps its other link and becomes a partial pointing that way.
            track.direction = track.GetOtherConnection(d);
            track.type = TrackType.Partial;
            Place(track);
        }
        changed = true;
    }

    Track CreateTrack(Vector2i p, Vector2i d, TrackType type)
    {
        GameObject trackObject = new GameObject("Track");
        trackObject.transform.SetParent(container, false);
        Track track = trackObject.AddComponent<Track>();
        track.position = p;
        track.direction = d;
        track.type = type;
        Place(track);
        // Going through the property makes sure the list exists before the new track is added.
        Pieces.Add(track);
        return track;
    }

    void RemoveTrack(Track track)
    {
        Pieces.Remove(track);
        // Destroy takes effect later, but removing from the list first makes queries stop seeing
        // the track at once.
        Destroy(track.gameObject);
    }

    // A piece stands on its tile, turned to its direction (up 0, right 90, down 180, left 270 degrees).
    static void Place(Piece piece)
    {
        Vector2i d = piece.direction;
        float angle = d == Vector2i.right ? 90 : d == Vector2i.down ? 180 : d == Vector2i.left ? 270 : 0;
        piece.transform.localPosition = piece.position.ToVector3();
        piece.transform.localRotation = Quaternion.Euler(0, angle, 0);
    }

    // A short hex string that identifies the level's layout: every piece's kind, place, direction and lock.
    string ComputeHash()
    {
        // 32-bit FNV-1a: each character is xored in and then multiplied by the FNV prime, wrapping
        // modulo 2^32 in the default unchecked context.
        uint h = 2166136261;
        foreach (Piece piece in Pieces)
        {
            Track track = piece as Track;
            // The string depends on list order too, so reordering the container's children changes
            // the hash.
            string s = string.Format("{0} {1} {2} {3} {4};", piece.GetType().Name, track ? track.type.ToString() : "", piece.position, piece.direction, piece.locked);
            foreach (char c in s)
            {
                h ^= c;
                h *= 16777619;
            }
        }
        // Formatted as exactly eight lowercase hex digits, zero padded.
        return h.ToString("x8");
    }
}
