/// <summary>
/// A Piece subclass that adds no members of its own.
/// </summary>
public class Carriage : Piece
{
}
