/*
 * Models a track tile from its type and its direction, deriving which cardinal sides it opens on
 * and local points along its path. Connections returns one of a set of shared static arrays, and
 * Connected compares against them by reference, so any new shape must reuse those arrays.
 * GetPositionAlong maps t from -0.5 to 0.5 through the tile and into the parent's space using the
 * local rotation and position.
 */
using UnityEngine;

public class Track : Piece
{
    public TrackType type;

    /// <summary>
    /// Partial opens on one side, curved on two adjacent sides, straight on two opposite sides and
    /// crossing on all four; a curve facing left, for example, opens up and left. An unknown type
    /// or direction gives null.
    /// </summary>
    public Vector2i[] Connections
    {
        get
        {
            switch (type)
            {
                case TrackType.Curved:
                    return GetCurvedConnections();
                case TrackType.Partial:
                    return GetPartialConnections();
                case TrackType.Straight:
                    return GetStraightConnections();
                case TrackType.Crossing:
                    return all;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Because of the reference checks, a null or any other array yields false.
    /// </summary>
    public bool Connected(Vector2i direction)
    {
        Vector2i[] c = Connections;

        if (direction == Vector2i.up)
            return c == all || c == up || c == upLeft || c == upRight || c == upDown;
        if (direction == Vector2i.down)
            return c == all || c == down || c == downLeft || c == downRight || c == upDown;
        if (direction == Vector2i.left)
            return c == all || c == left || c == upLeft || c == downLeft || c == leftRight;
        if (direction == Vector2i.right)
            return c == all || c == right || c == upRight || c == downRight || c == leftRight;

        return false;
    }

    /// <summary>
    /// A crossing passes straight through, so entering from left returns right. Otherwise the first
    /// listed side differing from the given one is returned, and a partial track returns zero when
    /// asked about its own side.
    /// </summary>
    public Vector2i GetOtherConnection(Vector2i connection)
    {
        if (type == TrackType.Crossing)
            return -connection;

        Vector2i[] connections = Connections;

        if (connections == null)
            return Vector2i.zero;

        foreach (Vector2i c in connections)
            if (c != connection)
                return c;

        return Vector2i.zero;
    }

    /// <summary>
    /// Moving along the tile's direction runs the path forward, otherwise in reverse, with t
    /// clamped to ±0.5. Partial and other types leave position at zero, so they return the tile's
    /// local position.
    /// </summary>
    public Vector3 GetPositionAlong(Vector2i heading, float t)
    {
        Vector3 position = Vector3.zero;
        t = Mathf.Clamp(t, -0.5f, 0.5f);

        switch (type)
        {
            case TrackType.Curved:
                position = GetPositionAlongCurved(heading == direction ? t : -t);
                break;
            case TrackType.Straight:
                position = GetPositionAlongStraight(heading == direction ? t : -t);
                break;
            case TrackType.Crossing:
                // Grid y maps to negative z here.
                position = new Vector3(t * heading.x, 0.0f, -t * heading.y);
                break;
        }

        return (transform.localRotation * position) + transform.localPosition;
    }

    private static Vector2i[] up = new Vector2i[] {Vector2i.up};
    private static Vector2i[] down = new Vector2i[] {Vector2i.down};
    private static Vector2i[] left = new Vector2i[] {Vector2i.left};
    private static Vector2i[] right = new Vector2i[] {Vector2i.right};
    private static Vector2i[] upLeft = new Vector2i[] {Vector2i.up, Vector2i.left};
    private static Vector2i[] upRight = new Vector2i[] {Vector2i.up, Vector2i.right};
    private static Vector2i[] downLeft = new Vector2i[] {Vector2i.down, Vector2i.left};
    private static Vector2i[] downRight = new Vector2i[] {Vector2i.down, Vector2i.right};
    private static Vector2i[] upDown = new Vector2i[] {Vector2i.up, Vector2i.down};
    private static Vector2i[] leftRight = new Vector2i[] {Vector2i.left, Vector2i.right};
    static Vector2i[] all = Vector2i.fourCardinals;

    /// <summary>
    /// A quarter circle of radius 0.5 about (0.5, 0, 0.5). t = -0.5 gives angle π/2 and point (0.5,
    /// 0, 0); t = 0.5 gives angle 0 and point (0, 0, 0.5).
    /// </summary>
    private Vector3 GetPositionAlongCurved(float t)
    {
        float angle = (0.5f - t) * Mathf.PI / 2.0f;
        return new Vector3(0.5f - Mathf.Cos(angle) * 0.5f, 0.0f, 0.5f - Mathf.Sin(angle) * 0.5f);
    }

    private Vector3 GetPositionAlongStraight(float t)
    {
        return new Vector3(0.0f, 0.0f, t);
    }

    private Vector2i[] GetCurvedConnections()
    {
        if (direction == Vector2i.up)
            return upRight;
        if (direction == Vector2i.down)
            return downLeft;
        if (direction == Vector2i.left)
            return upLeft;
        if (direction == Vector2i.right)
            return downRight;
        return null;
    }

    private Vector2i[] GetPartialConnections()
    {
        if (direction == Vector2i.up)
            return up;
        if (direction == Vector2i.down)
            return down;
        if (direction == Vector2i.left)
            return left;
        if (direction == Vector2i.right)
            return right;
        return null;
    }

    private Vector2i[] GetStraightConnections()
    {
        if (direction == Vector2i.up || direction == Vector2i.down)
            return upDown;
        if (direction == Vector2i.right || direction == Vector2i.left)
            return leftRight;
        return null;
    }
}
