// Stand-in for Unity's UI: Text, a Graphic that shows a string.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		public string text = "";
	}
}
