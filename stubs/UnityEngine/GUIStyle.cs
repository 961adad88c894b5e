// Stand-in for Unity's GUIStyle and TextAnchor: data holders, since nothing is drawn.
namespace UnityEngine
{
	public class GUIStyle
	{
		public string name = string.Empty;
		public GUIStyleState normal = new GUIStyleState();
		public int fontSize;
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor;
	}

	public enum TextAnchor
	{
		UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
	}
}
