public class Door : Piece
{
    public DoorType type;
    public Beam beam;

    public DoorType Type
    {
        get { return type; }
    }

    // The door opens: its beam retracts after the delay.
    public void Open(float seconds)
    {
        beam.AnimateOut(seconds);
    }
}
