/// <summary>
/// Two values, Exit first and so the default.
/// </summary>
public enum DoorType
{
    Exit,
    OuterExit
}
