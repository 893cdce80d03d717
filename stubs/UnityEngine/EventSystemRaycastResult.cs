// Stand-in for Unity's event system: RaycastResult, one object hit by EventSystem.RaycastAll.
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
		public GameObject gameObject;
		public float index;
		// The draw order: a higher depth is drawn later, on top.
		public int depth;
		public Vector3 worldPosition;
		public Vector2 screenPosition;
	}
}
