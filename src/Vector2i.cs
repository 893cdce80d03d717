/*
 * Integer grid coordinate in which y grows down the screen. FromVector3 and ToVector3 map it to
 * world x and negative z, so grid up is world +z. It provides adding, subtracting, negating,
 * quarter-turn rotation and value equality with a matching hash.
 */
using System;
using UnityEngine;

[Serializable]
public struct Vector2i
{
    public static readonly Vector2i zero = new Vector2i(0, 0);
    public static readonly Vector2i up = new Vector2i(0, -1);
    public static readonly Vector2i down = new Vector2i(0, 1);
    public static readonly Vector2i left = new Vector2i(-1, 0);
    public static readonly Vector2i right = new Vector2i(1, 0);
    /// <summary>
    /// Listed clockwise, so each entry is Rotate(1) of the entry before it: up (0, -1) becomes
    /// right (1, 0).
    /// </summary>
    public static readonly Vector2i[] fourCardinals = new Vector2i[] { up, right, down, left };

    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    // Quarter turns clockwise as seen from above (y points down the screen): up, right, down, left.
    public Vector2i Rotate(int quarterTurns)
    {
        Vector2i v = this;
        // Any count is first brought into 0..3, so -1 becomes 3 and 5 becomes 1.
        for (int i = (quarterTurns % 4 + 4) % 4; i > 0; --i)
            v = new Vector2i(-v.y, v.x);
        return v;
    }

    public bool IsCardinal()
    {
        // True only for the four unit neighbours, never for (0, 0).
        return Math.Abs(x) + Math.Abs(y) == 1;
    }

    public bool IsDiagonal()
    {
        return Math.Abs(x) == 1 && Math.Abs(y) == 1;
    }

    public static Vector2i FromVector3(Vector3 v)
    {
        // Rounds to the nearest tile: world (2.4, 0, -3.6) gives (2, 4).
        return new Vector2i(Mathf.RoundToInt(v.x), Mathf.RoundToInt(-v.z));
    }

    public Vector3 ToVector3()
    {
        return new Vector3(x, 0, -y);
    }

    public static Vector2i operator +(Vector2i a, Vector2i b)
    {
        return new Vector2i(a.x + b.x, a.y + b.y);
    }

    public static Vector2i operator -(Vector2i a, Vector2i b)
    {
        return new Vector2i(a.x - b.x, a.y - b.y);
    }

    public static Vector2i operator -(Vector2i a)
    {
        return new Vector2i(-a.x, -a.y);
    }

    public static bool operator ==(Vector2i a, Vector2i b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Vector2i a, Vector2i b)
    {
        return !(a == b);
    }

    public override bool Equals(object other)
    {
        return other is Vector2i && this == (Vector2i)other;
    }

    public override int GetHashCode()
    {
        // (1, 0) hashes to 397 and (0, 1) hashes to 1, so swapped coordinates differ.
        return x * 397 ^ y;
    }

    public override string ToString()
    {
        return string.Format("({0}, {1})", x, y);
    }
}
