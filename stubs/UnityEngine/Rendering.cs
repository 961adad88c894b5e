// Stand-in for Unity's rendering types: data holders that draw nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
		// one material per renderer here, so the shared one is the same
		public Material sharedMaterial { get { return material; } set { material = value; } }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			// Any name gives a new shader here, while Unity returns null for a shader it cannot
			// find.
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Color color = Color.white;
		public int renderQueue;

		internal readonly System.Collections.Generic.Dictionary<string, Color> colors = new System.Collections.Generic.Dictionary<string, Color>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source) : this(source.shader)
		{
			mainTexture = source.mainTexture;
			color = source.color;
			renderQueue = source.renderQueue;
		}

		public void SetColor(string propertyName, Color color)
		{
			// color stays unchanged even for the main colour property, which Unity's SetColor
			// would change.
			colors[propertyName] = color;
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class GUI
	{
		public static Color color = Color.white;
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

		public static void Label(Rect position, string text, GUIStyle style)
		{
			Label(position, text);
		}

		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
		{
		}
	}
}
