// Stand-in for Unity's UI: CanvasGroup, settings shared by the UI below an object.
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1;
		// Off: the Selectables below are not interactable.
		public bool interactable = true;
		// Off: the Graphics below are not hit by raycasts.
		public bool blocksRaycasts = true;
		// On: CanvasGroups above this one have no effect below it.
		public bool ignoreParentGroups;
	}
}
