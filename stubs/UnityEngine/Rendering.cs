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
		public static void Label(Rect position, string text)
		{
		}
	}
}
