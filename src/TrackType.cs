/// <summary>
/// Kinds of track that can lie on a tile.
/// </summary>
public enum TrackType
{
    Straight,
    Curved,
    Partial,
    Crossing,
    Simple
}
