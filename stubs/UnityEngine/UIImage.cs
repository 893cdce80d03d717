// Stand-in for Unity's UI: Image, a Graphic that shows a picture.
namespace UnityEngine.UI
{
	public class Image : Graphic {}
}
