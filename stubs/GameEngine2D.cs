// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.HighLevel.GameEngine2D): no renderer.
// Nodes hold what is set on them; Director.Render prints a "screen:" line each time what the
// running scene shows changes.
using System;
using System.Collections.Generic;
using System.Text;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	public class Node
	{
		public List<Node> Children = new List<Node>();
		public Vector2 Position;
		public Vector2 Scale = new Vector2(1, 1);
		public Vector2 Pivot;
		public float Angle;

		public void AddChild(Node child)
		{
			Children.Add(child);
		}

		/// <summary>
		/// doCleanup is ignored here; the SDK also cleans up each removed child when it is true.
		/// </summary>
		public void RemoveAllChildren(bool doCleanup)
		{
			Children.Clear();
		}

		public void Rotate(float angle)
		{
			Angle += angle;
		}
	}

	public class Camera
	{
		public bool FromViewport;

		public void SetViewFromViewport()
		{
			FromViewport = true;
		}
	}

	public class Scene : Node
	{
		public Camera Camera = new Camera();
	}

	public class TransitionDirectionalFade : Scene
	{
		public Scene NextScene;
		public float Duration;
		public Func<float, float> Tween;

		public TransitionDirectionalFade(Scene next)
		{
			NextScene = next;
		}
	}

	public class SpriteUV : Node
	{
		public TextureInfo TextureInfo;
		public TRS Quad = new TRS();
		public bool FlipU;
		public Vector4 Color = Vector4.One;

		public SpriteUV(TextureInfo tif)
		{
			TextureInfo = tif;
		}

		public void CenterSprite()
		{
			CenterSprite(new Vector2(0.5f, 0.5f));
		}

		/// <summary>
		/// Moves the quad so that the point at pivot (0 to 1 of its size) sits on Position.
		/// </summary>
		public void CenterSprite(Vector2 pivot)
		{
			Quad.T = new Vector2(-Quad.S.X * pivot.X, -Quad.S.Y * pivot.Y);
		}
	}

	public class Label : Node
	{
		public string Text;
		public FontMap FontMap;
		public Vector4 Color = Vector4.One;

		public Label(string text, FontMap fontMap)
		{
			Text = text;
			FontMap = fontMap;
		}
	}

	public class RawSpriteTile
	{
		public TRS Quad;
		public Vector2i TileIndex2D;
		public bool FlipU;
		public bool FlipV;

		public RawSpriteTile(TRS quad, Vector2i tileIndex, bool flipU, bool flipV)
		{
			Quad = quad;
			TileIndex2D = tileIndex;
			FlipU = flipU;
			FlipV = flipV;
		}
	}

	public class RawSpriteTileList : Node
	{
		public TextureInfo TextureInfo;
		public List<RawSpriteTile> Sprites = new List<RawSpriteTile>();

		public RawSpriteTileList(TextureInfo tif)
		{
			TextureInfo = tif;
		}
	}

	public class Director
	{
		public static Director Instance;
		public DrawContext GL = new DrawContext();
		public Scene CurrentScene;
		private string lastScreen;

		public class DrawContext
		{
			public GraphicsContext Context = new GraphicsContext();
		}

		public static void Initialize(uint spritesCapacity, uint drawHelpersCapacity, GraphicsContext context)
		{
			Instance = new Director();
			if (context != null)
				Instance.GL.Context = context;
		}

		public void RunWithScene(Scene scene, bool manualLoop)
		{
			CurrentScene = scene;
		}

		public void ReplaceScene(Scene scene)
		{
			CurrentScene = scene;
		}

		/// <summary>
		/// Does nothing here; the SDK's Update advances the scheduled updates and actions of the
		/// running scene.
		/// </summary>
		public void Update()
		{
		}

		/// <summary>
		/// What the scene shows, in drawing order: each sprite's image, each non-empty tile list's
		/// image with its tile count, and each label's text in quotes.
		/// </summary>
		public static string Screen(Scene scene)
		{
			StringBuilder line = new StringBuilder("screen:");
			foreach (Node n in scene.Children)
			{
				SpriteUV sprite = n as SpriteUV;
				RawSpriteTileList tiles = n as RawSpriteTileList;
				Label label = n as Label;
				if (sprite != null && sprite.Quad.S.X != 0 && sprite.Quad.S.Y != 0)
					line.Append(" " + Shown.Path(sprite.TextureInfo.Texture.FileName));
				else if (tiles != null && tiles.Sprites.Count > 0)
					line.Append(" " + Shown.Path(tiles.TextureInfo.Texture.FileName) + "[" + tiles.Sprites.Count + "]");
				else if (label != null)
					line.Append(" \"" + label.Text + "\"");
			}
			return line.ToString();
		}

		public void Render()
		{
			Scene shown = CurrentScene;
			// A transition's next scene is shown at once, while the SDK draws the fade over
			// Duration.
			while (shown is TransitionDirectionalFade)
				shown = ((TransitionDirectionalFade)shown).NextScene;
			string screen = Screen(shown);
			if (screen != lastScreen)
				Console.WriteLine(screen);
			lastScreen = screen;
		}

		public void PostSwap()
		{
		}
	}
}
