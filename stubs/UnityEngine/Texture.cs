// Stand-ins for the Unity engine's textures (Texture, Texture2D, RenderTexture, Cubemap) and their
// enums. Nothing is uploaded or drawn: a texture keeps its size and settings, a Texture2D keeps a real
// pixel buffer (bottom row first, as in the engine) that EncodeToPNG writes out as a real PNG file.
// There is no screen to read: ReadPixels leaves the buffer as it was.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Texture : Object
	{
		static int nextNativeID;

		[SerializeField] int m_Width;
		[SerializeField] int m_Height;
		[SerializeField] FilterMode m_FilterMode = FilterMode.Bilinear;
		[SerializeField] TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;
		int nativeID;

		internal Texture()
		{
		}

		internal Texture(int width, int height)
		{
			m_Width = width;
			m_Height = height;
		}

		public int width {
			get { return m_Width; }
		}

		public int height {
			get { return m_Height; }
		}

		public FilterMode filterMode {
			get { return m_FilterMode; }
			set { m_FilterMode = value; }
		}

		public TextureWrapMode wrapMode {
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}

		// The texture's handle (nonzero, one a texture), as a device would give once it exists.
		public int GetNativeTextureID()
		{
			if (nativeID == 0) {
				nativeID = ++nextNativeID;
			}
			return nativeID;
		}

		internal override Object CloneObject()
		{
			Texture copy = (Texture)base.CloneObject();
			copy.nativeID = 0;
			return copy;
		}
	}

	public class Texture2D : Texture
	{
		[SerializeField] TextureFormat m_Format;
		Color32[] pixels;

		// A blank texture asset (what a load of missing art gives).
		Texture2D() : this(0, 0)
		{
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : base(width, height)
		{
			m_Format = format;
			pixels = new Color32[Math.Max(0, width) * Math.Max(0, height)];
		}

		internal override Object CloneObject()
		{
			Texture2D copy = (Texture2D)base.CloneObject();
			copy.pixels = (Color32[])pixels.Clone();
			return copy;
		}

		// Uploads the pixels to the device: nothing to upload to here.
		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		// Reads the screen into the buffer: nothing is drawn here, so the buffer stays as it was.
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		// The pixels as a PNG file: RGB for an RGB24 texture, RGBA otherwise, 8 bits a channel.
		public byte[] EncodeToPNG()
		{
			bool alpha = m_Format != TextureFormat.RGB24;
			int channels = alpha ? 4 : 3;
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true)) {
				byte[] row = new byte[1 + width * channels];
				for (int y = height - 1; y >= 0; y--) {
					for (int x = 0; x < width; x++) {
						Color32 c = pixels[y * width + x];
						int i = 1 + x * channels;
						row[i] = c.r;
						row[i + 1] = c.g;
						row[i + 2] = c.b;
						if (alpha) {
							row[i + 3] = c.a;
						}
					}
					z.Write(row, 0, row.Length);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			byte[] header = new byte[13];
			BigEndian(header, 0, (uint)width);
			BigEndian(header, 4, (uint)height);
			header[8] = 8;
			header[9] = (byte)(alpha ? 6 : 2);
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", raw.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] chunk = new byte[12 + data.Length];
			BigEndian(chunk, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++) {
				chunk[4 + i] = (byte)type[i];
			}
			Array.Copy(data, 0, chunk, 8, data.Length);
			BigEndian(chunk, 8 + data.Length, Crc32.Update(0u, chunk, 4, 4 + data.Length));
			s.Write(chunk, 0, chunk.Length);
		}

		static void BigEndian(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}
	}

	public class RenderTexture : Texture
	{
		// A blank render texture asset.
		RenderTexture() : base(0, 0)
		{
		}

		// depth: the bits of its depth buffer; there is no buffer to allocate here.
		public RenderTexture(int width, int height, int depth) : base(width, height)
		{
		}

		// The render target that drawing goes to (null: the screen).
		public static RenderTexture active { get; set; }

		// Creates the device resource; there is no device here, so there is nothing that can fail.
		public bool Create()
		{
			return true;
		}
	}

	// A cube map texture asset: a blank placeholder here.
	public class Cubemap : Texture
	{
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum FilterMode
	{
		Bilinear = 1
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}
}
