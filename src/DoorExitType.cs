/// <summary>
/// Two values, Primary first and so the default.
/// </summary>
public enum DoorExitType
{
    Primary,
    Secondary
}
