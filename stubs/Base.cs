// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.HighLevel.GameEngine2D.Base): the
// helpers and holders that the game calls. Input2.GamePad0 reads the buttons that
// SystemEvents.CheckEvents took from standard input.
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
	public class TextureInfo : System.IDisposable
	{
		public Texture2D Texture;
		public Vector2i NumTiles;

		public TextureInfo(string fileName) : this(new Texture2D(fileName, false), new Vector2i(1, 1))
		{
		}

		public TextureInfo(Texture2D texture, Vector2i numTiles)
		{
			Texture = texture;
			NumTiles = numTiles;
		}

		public void Dispose()
		{
			Texture.Dispose();
		}
	}

	public struct Bounds2
	{
		public Vector2 Min;
		public Vector2 Max;

		public Bounds2(Vector2 min, Vector2 max)
		{
			Min = min;
			Max = max;
		}
	}

	/// <summary>
	/// A quad: T its corner, S its size.
	/// </summary>
	public class TRS
	{
		/// <summary>
		/// Unlike the SDK's TRS, which also carries a rotation R, this stub keeps only T and S, so
		/// quads built from it are never turned.
		/// </summary>
		public Vector2 T;
		public Vector2 S;

		public TRS()
		{
		}

		public TRS(Bounds2 bounds)
		{
			T = bounds.Min;
			S = new Vector2(bounds.Max.X - bounds.Min.X, bounds.Max.Y - bounds.Min.Y);
		}
	}

	public static class Math
	{
		public static float Lerp(float a, float b, float x)
		{
			return a + (b - a) * x;
		}

		public static float Deg2Rad(float degrees)
		{
			return degrees * (float)System.Math.PI / 180.0f;
		}

		public static float PowEaseOut(float x, float power)
		{
			return 1.0f - (float)System.Math.Pow(1.0f - x, power);
		}
	}

	public class FontMap
	{
		public Sce.PlayStation.Core.Imaging.Font Font;
		public string Charset;
		public int FontSize;

		public FontMap(Sce.PlayStation.Core.Imaging.Font font, string charset, int fontSize)
		{
			Font = font;
			Charset = charset;
			FontSize = fontSize;
		}
	}

	public static class Input2
	{
		public static readonly GamePad GamePad0 = new GamePad();

		public class Button
		{
			private GamePadButtons button;

			public Button(GamePadButtons button)
			{
				this.button = button;
			}

			public bool Down
			{
				get { return (SystemEvents.Held & button) != 0; }
			}

			public bool Press
			{
				get { return (SystemEvents.Pressed & button) != 0; }
			}
		}

		public class GamePad
		{
			public readonly Button Left = new Button(GamePadButtons.Left);
			public readonly Button Up = new Button(GamePadButtons.Up);
			public readonly Button Right = new Button(GamePadButtons.Right);
			public readonly Button Down = new Button(GamePadButtons.Down);
			public readonly Button Square = new Button(GamePadButtons.Square);
			public readonly Button Cross = new Button(GamePadButtons.Cross);
			public readonly Button Circle = new Button(GamePadButtons.Circle);
			public readonly Button Triangle = new Button(GamePadButtons.Triangle);
			public readonly Button Start = new Button(GamePadButtons.Start);
			public readonly Button Select = new Button(GamePadButtons.Select);
		}
	}
}
