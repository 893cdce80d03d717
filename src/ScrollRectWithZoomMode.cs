/// <summary>
/// What the scroll view's current gesture is doing.
/// </summary>
public enum ScrollRectWithZoomMode
{
	None,
	Panning,
	Zooming
}
