// Stand-in for the Unity engine: textures with live Color pixel storage and PNG encoding.
using System;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		internal Color[] pixels;
		public TextureFormat format { get; private set; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {}
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Resize(width, height, format, mipmap); }
		public bool Resize(int width, int height) => Resize(width, height, format, true);
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) {
			this.width = width; this.height = height; this.format = format;
			pixels = new Color[width * height];
			return true;
		}
		int Index(int x, int y) {
			if (wrapMode == TextureWrapMode.Clamp) { x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1); }
			else { x %= width; y %= height; if (x < 0) x += width; if (y < 0) y += height; }
			return y * width + x;
		}
		Color Read(int i) { Color c = pixels[i]; if (format == TextureFormat.RGB24) c.a = 1; return c; }
		public Color GetPixel(int x, int y) => Read(Index(x, y));
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
			var r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = Read((y + j) * width + x + i);
			return r;
		}
		public void SetPixels(Color[] colors) => SetPixels(0, 0, width, height, colors);
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
			if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++) Array.Copy(colors, j * blockWidth, pixels, (y + j) * width + x, blockWidth);
		}
		/// <summary>
		/// Pixel writes go straight into the stored Color array, so this stub has nothing to do
		/// here, while Unity's Apply uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply() {}
		public byte[] EncodeToPNG() {
			var data = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++) {
					Color c = Read(y * width + x);
					int o = ((height - 1 - y) * width + x) * 4;
					for (int k = 0; k < 4; k++) data[o + k] = (byte)Math.Round(Mathf.Clamp01(c[k]) * 255f);
				}
			using var ms = new MemoryStream();
			new ImageWriter().WritePng(data, width, height, ColorComponents.RedGreenBlueAlpha, ms);
			return ms.ToArray();
		}
	}
}
