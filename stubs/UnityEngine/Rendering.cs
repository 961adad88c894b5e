// Stand-in for Unity's rendering types: data holders that draw nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
		}
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class GUI
	{
		// the texts of the labels of the last OnGUI frame: what the screen would show
		public static readonly System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
		static int frame;

		public static void Label(Rect position, string text)
		{
			if (frame != Time.frameCount)
			{
				frame = Time.frameCount;
				texts.Clear();
			}
			texts.Add(text);
		}
	}
}
