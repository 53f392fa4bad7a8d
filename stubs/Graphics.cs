// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Graphics): no device. A texture
// is a PNG file that exists, sized from its header; the context keeps about 60 frames a second.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Sce.PlayStation.Core.Imaging;

namespace Sce.PlayStation.Core.Graphics
{
	public enum TextureFilterMode
	{
		Nearest,
		Linear,
		Disabled
	}

	public class Texture2D : IDisposable
	{
		public string FileName;
		public int Width;
		public int Height;
		public TextureFilterMode Filter;

		public Texture2D(string fileName, bool mipmap)
		{
			if (!File.Exists(fileName))
				throw new FileNotFoundException("Texture not found.", fileName);
			FileName = fileName;
			// A PNG holds its width and height, big-endian, at bytes 16 and 20 of its IHDR chunk.
			byte[] head = new byte[24];
			using (FileStream s = File.OpenRead(fileName))
				s.ReadExactly(head, 0, 24);
			Width = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
			Height = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
		}

		public void SetFilter(TextureFilterMode mode)
		{
			Filter = mode;
		}

		public void Dispose()
		{
		}
	}

	public class GraphicsContext
	{
		public Vector4 ClearColor;
		private Stopwatch clock = Stopwatch.StartNew();

		public void SetClearColor(Vector4 color)
		{
			ClearColor = color;
		}

		public ImageRect GetViewport()
		{
			return new ImageRect(0, 0, 960, 544);
		}

		public void SwapBuffers()
		{
			int wait = 16 - (int)clock.ElapsedMilliseconds;
			if (wait > 0)
				Thread.Sleep(wait);
			clock.Restart();
		}
	}
}
