/// <summary>
/// Four named states, None first and so the default value of a field of this type.
/// </summary>
public enum BuildMode
{
    None,
    Detect,
    RemovingFromMiddle,
    DraggingElsewhere
}
