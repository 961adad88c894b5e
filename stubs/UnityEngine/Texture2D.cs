// Stand-in for Unity's Texture2D and RenderTexture: they keep their pixels,
// and as nothing is drawn, what ReadPixels reads from the screen is black.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		/// <summary>
		/// format and mipmap are ignored in this stub, while Unity stores the pixels in the given
		/// format and builds mip levels when asked.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int i = 0; i < blockWidth * blockHeight; i++)
			{
				pixels[(y + i / blockWidth) * width + x + i % blockWidth] = colors[i];
			}
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
			Color[] screen = new Color[(int)source.width * (int)source.height];
			for (int i = 0; i < screen.Length; i++)
			{
				screen[i] = Color.black;
			}
			SetPixels(destX, destY, (int)source.width, (int)source.height, screen);
		}

		// there is no GPU to upload the pixels to
		public void Apply()
		{
		}

		// an RGBA PNG, the bottom row last
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				for (int y = height - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					for (int x = 0; x < width; x++)
					{
						Color c = pixels[y * width + x];
						z.Write(new[] { Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a) }, 0, 4);
					}
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			Chunk(png, "IHDR", new[] { (byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width,
				(byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height, (byte)8, (byte)6, (byte)0, (byte)0, (byte)0 });
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte Byte(float f)
		{
			return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255);
		}

		static void Chunk(Stream png, string type, byte[] data)
		{
			byte[] body = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
			data.CopyTo(body, 4);
			uint crc = 0xffffffff;
			foreach (byte b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			crc ^= 0xffffffff;
			png.Write(new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length }, 0, 4);
			png.Write(body, 0, body.Length);
			png.Write(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, 0, 4);
		}
	}

	public class RenderTexture : Texture
	{
		// where the cameras without a targetTexture draw; null is the screen
		public static RenderTexture active;

		/// <summary>
		/// The depth argument is ignored here, while Unity allocates a depth buffer with that many
		/// bits.
		/// </summary>
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}
	}
}
