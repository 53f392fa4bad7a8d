// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Imaging): fonts only hold what
// they are made with.
namespace Sce.PlayStation.Core.Imaging
{
	public enum FontAlias
	{
		System
	}

	public enum FontStyle
	{
		Regular,
		Bold
	}

	public class Font
	{
		public FontAlias Alias;
		public int Size;
		public FontStyle Style;

		public Font(FontAlias alias, int size, FontStyle style)
		{
			Alias = alias;
			Size = size;
			Style = style;
		}
	}

	public struct ImageRect
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public ImageRect(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
	}
}
