// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core): plain value types that hold
// what they are given.
namespace Sce.PlayStation.Core
{
	public struct Vector2
	{
		public float X;
		public float Y;
		public static readonly Vector2 Zero = new Vector2(0, 0);

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}
	}

	public struct Vector2i
	{
		public int X;
		public int Y;

		public Vector2i(int x, int y)
		{
			X = x;
			Y = y;
		}
	}

	public struct Vector4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;
		public static readonly Vector4 One = new Vector4(1, 1, 1, 1);

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public static Vector4 operator /(Vector4 a, Vector4 b)
		{
			return new Vector4(a.X / b.X, a.Y / b.Y, a.Z / b.Z, a.W / b.W);
		}
	}

	public static class Colors
	{
		public static readonly Vector4 White = Vector4.One;
	}
}

namespace Sce.PlayStation.Core
{
	/// <summary>
	/// What the stand-in prints of a file: its path under /Application.
	/// </summary>
	internal static class Shown
	{
		public static string Path(string file)
		{
			return file.StartsWith("/Application/") ? file.Substring("/Application/".Length) : file;
		}
	}
}
