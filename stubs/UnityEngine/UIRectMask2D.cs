// Stand-in for Unity's UI: RectMask2D, which clips the UI below it (here only raycasts) to its rect.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class RectMask2D : UIBehaviour {}
}
