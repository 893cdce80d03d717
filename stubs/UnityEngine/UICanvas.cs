// Stand-in for Unity's UI: Canvas, the root the UI is drawn in (the host's is screen-space overlay).
namespace UnityEngine
{
	public sealed class Canvas : Behaviour {}
}
