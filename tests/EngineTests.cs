/*
 * Unit tests that drive the console drawer, entity behaviours, sprite renderers, world bursts and
 * the Spriter model directly, without starting the program. Shared helpers build a ConsoleCore
 * with both sheets loaded and a World whose /Application link is in place. They read back what was
 * queued by adding it to a fresh Scene, whose first child holds the small-sheet tiles and whose
 * second holds the big-sheet ones. Float results are compared through FloatEquality's tolerance.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ConsoleEngine;
using EntityEngine;
using PSMSpriter;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Xunit;

namespace KingBean.Tests
{
	public class EngineTests
	{
		/// <summary>
		/// Test data sits in a data folder beside the test assembly, so paths do not depend on the
		/// working directory.
		/// </summary>
		public static string data(string file)
		{
			return Path.Combine(System.AppContext.BaseDirectory, "data", file);
		}

		/// <summary>
		/// Reads under a culture that writes decimals with a comma and groups digits with a space.
		/// </summary>
		public static T commaDecimals<T>(System.Func<T> read)
		{
			CultureInfo was = CultureInfo.CurrentCulture;
			// Cloning the invariant culture keeps every other number rule fixed, so only the two
			// separators differ; the finally restores the caller's culture even when read throws.
			CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			comma.NumberFormat.NumberDecimalSeparator = ",";
			comma.NumberFormat.NumberGroupSeparator = " ";
			CultureInfo.CurrentCulture = comma;
			try { return read(); }
			finally { CultureInfo.CurrentCulture = was; }
		}

		public static ConsoleCore console()
		{
			ConsoleCore cc = new ConsoleCore();
			cc.loadSprites(data("sheet.png"), 5, 5);
			cc.loadSpritesBig(data("sheet.png"), 5, 5);
			// initFrame runs after both sheets load, so a test starts from an empty queue of drawn
			// tiles.
			cc.initFrame();
			return cc;
		}

		public static List<RawSpriteTile> drawn(ConsoleCore cc, int list)
		{
			Scene scene = new Scene();
			// Child 0 of the scene holds the small-sheet tiles and child 1 the big-sheet ones, as
			// the tests index them.
			cc.addToScene(scene);
			return ((RawSpriteTileList)scene.Children[list]).Sprites;
		}

		private static World world()
		{
			// Game.link runs first so /Application points at the game's files before the World is
			// built.
			Game.link();
			World w = new World(new Scene());
			w.console = console();
			return w;
		}

		[Fact]
		public void consoleCorePlacesTilesTopDownWithSheetRowsFlipped()
		{
			ConsoleCore cc = console();
			cc.drawSprite(64, 0, 7);
			cc.drawSprite(0, 100, 2, 0, true, false);
			cc.drawSpriteBig(10, 0, 1, 0);
			List<RawSpriteTile> small = drawn(cc, 0);
			// Sprite 7 on a five-wide sheet is column 2, row 1; the expected index (2, 3) counts
			// that row from the bottom, 4 - 1, and y 0 becomes 544 - 64 - 0 = 480, the quad's
			// bottom-up corner.
			Assert.Equal(new float[] { 64, 480, 64, 64 }, new float[] { small[0].Quad.T.X, small[0].Quad.T.Y, small[0].Quad.S.X, small[0].Quad.S.Y });
			Assert.Equal(new Vector2i(2, 3), small[0].TileIndex2D);
			// Drawn at y 100 the quad sits at 544 - 64 - 100 = 380; sprite 2 is in row 0, hence
			// sheet row 4.
			Assert.Equal(380, small[1].Quad.T.Y);
			Assert.Equal(new Vector2i(2, 4), small[1].TileIndex2D);
			Assert.True(small[1].FlipU && !small[1].FlipV);
			RawSpriteTile big = drawn(cc, 1)[0];
			// A big tile is 128 wide, so y 0 gives 544 - 128 = 416; sprite 1 is column 1, row 0,
			// hence (1, 4).
			Assert.Equal(new float[] { 10, 416, 128 }, new float[] { big.Quad.T.X, big.Quad.T.Y, big.Quad.S.X });
			Assert.Equal(new Vector2i(1, 4), big.TileIndex2D);
		}

		[Fact]
		public void velocityMovesByFrameTimeAndDecaysTowardsZeroAndTheFallCap()
		{
			World w = world();
			List<Entity> removed = new List<Entity>();
			Entity e = new Entity(10, 10);
			e.x = 100; e.y = 100; e.xv = 10; e.yv = -17.9f;
			new VeclocityBehaviour(true).Perform(e, w, null, removed, 30);
			// A 30 ms frame moves the entity by twice its velocity, 100 + 10 · 2 = 120 and 100 -
			// 17.9 · 2 = 64.2; xv loses 0.8 while yv reaches -18.3.
			Assert.Equal(new float[] { 120, 64.2f, 9.2f, -18.3f, 0.4f }, new float[] { e.x, e.y, e.xv, e.yv, e.rot }, new FloatEquality());
			e.xv = -0.1f;
			new VeclocityBehaviour(true).Perform(e, w, null, removed, 15);
			// A small velocity stops at zero rather than crossing it.
			Assert.Equal(0, e.xv);
			// -18.3 is the fall cap, so yv grows no further.
			Assert.Equal(-18.3f, e.yv, 3);
			e.xv = 5;
			new VeclocityBehaviour(false).Perform(e, w, null, removed, 15);
			// Built with false, the behaviour leaves xv alone.
			Assert.Equal(5, e.xv);
			Assert.Empty(removed);
		}

		[Fact]
		public void velocityShrinksAndRemovesWhatLeavesTheScreen()
		{
			World w = world();
			List<Entity> removed = new List<Entity>();
			Entity e = new Entity(10, 10);
			e.x = 500; e.y = 200;
			VeclocityBehaviour shrink = new VeclocityBehaviour(false, true);
			shrink.Perform(e, w, null, removed, 15);
			// One 15 ms step shrinks the width from 10 to 8; at width 1 the next step removes the
			// entity.
			Assert.Equal(8, e.w, 3);
			Assert.Empty(removed);
			e.w = 1;
			shrink.Perform(e, w, null, removed, 15);
			Assert.Equal(new Entity[] { e }, removed);

			removed.Clear();
			Entity right = new Entity(10, 10), left = new Entity(10, 10), kept = new Entity(10, 10);
			// The viewport is 960 wide: x 961 is past its right edge and x -11 puts a 10-wide
			// entity wholly left of 0, while x 950 still overlaps.
			right.x = 961; left.x = -11; kept.x = 950;
			foreach (Entity o in new Entity[] { right, left, kept })
				new VeclocityBehaviour(false).Perform(o, w, null, removed, 0);
			Assert.Equal(new Entity[] { right, left }, removed);
			VeclocityBehaviour stays = new VeclocityBehaviour(false);
			// With osd off, an entity off the screen is not queued for removal.
			stays.osd = false;
			stays.Perform(right, w, null, removed, 0);
			Assert.Equal(2, removed.Count);
		}

		/// <summary>
		/// Asks for its own removal on its first run; the test expects it never to run again.
		/// </summary>
		private class Once : Behaviour
		{
			public int runs;

			public void Perform(Entity e, World w, List<Behaviour> removeBehaviour, List<Entity> removeEntity, int delta)
			{
				runs++;
				removeBehaviour.Add(this);
			}
		}

		[Fact]
		public void timeOutAndUpdateAllRemoveWhatBehavioursQueue()
		{
			World w = world();
			Entity a = new Entity(1, 1), b = new Entity(1, 1);
			Once once = new Once();
			a.addBehaviour(once);
			b.addBehaviour(new TimeOutBehaviour(20));
			List<Entity> all = new List<Entity> { a, b };
			// After 15 ms the 20 ms timeout has not run out, so both entities stay while a's
			// behaviour list is already empty; after 30 ms b is removed.
			Entity.updateAll(all, w, 15);
			Assert.Equal(2, all.Count);
			Assert.Empty(a.mind);
			Entity.updateAll(all, w, 15);
			Assert.Equal(new Entity[] { a }, all);
			Assert.Equal(1, once.runs);
		}

		[Fact]
		public void smallSpriteRendererStepsEveryTenDrawsAndBlinks()
		{
			World w = world();
			Entity e = new Entity(64, 64);
			e.x = 32; e.y = 32; e.frame = 0; e.frameMax = 2; e.tilex = 1;
			SmallSpriteRenderer r = new SmallSpriteRenderer();
			for (int i = 0; i < 20; i++) r.draw(e, w);
			string steps = string.Concat(drawn(w.console, 0).Select(s => s.TileIndex2D.X));
			// The tile column is tilex plus the frame: it steps on the tenth draw and again ten
			// draws later, where frameMax 2 wraps it back to 1.
			Assert.Equal(new string('1', 9) + new string('2', 10) + "1", steps);
			w.console.initFrame();
			e.flash = true;
			for (int i = 0; i < 10; i++) r.draw(e, w);
			// While flash is set, only 4 of 10 draws produce a tile.
			Assert.Equal(4, drawn(w.console, 0).Count);
		}

		[Fact]
		public void animatedSpriteRendererStepsEveryFifteenDrawsTakesTheQueuedCountAndBlinks()
		{
			World w = world();
			Entity e = new Entity(128, 128);
			e.frame = 0; e.frameMax = 2; e.nextFrameMax = 3;
			AnimatedSpriteRenderer r = new AnimatedSpriteRenderer();
			for (int i = 0; i < 75; i++) r.draw(e, w);
			string steps = string.Concat(drawn(w.console, 1).Select(s => s.TileIndex2D.X));
			// The frame steps every 15 draws and wraps at 2, until nextFrameMax 3 is in force and
			// frame 2 appears.
			Assert.Equal(new string('0', 15) + new string('1', 15) + new string('0', 15) + new string('1', 15) + new string('2', 15), steps);
			Assert.Equal(3, e.frameMax);
			w.console.initFrame();
			e.invunerable = 5;
			for (int i = 0; i < 10; i++) r.draw(e, w);
			// While invunerable is set, only 5 of 10 draws produce a tile.
			Assert.Equal(5, drawn(w.console, 1).Count);
		}

		[Fact]
		public void worldBurstsMakeTheirParticlesInTheirCell()
		{
			World w = world();
			int[] counts = new int[8];
			System.Action[] bursts = { () => w.grassBurst(2, 3), () => w.rockBurst(2, 3), () => w.skullBurst(2, 3), () => w.bombBurst(2, 3),
				() => w.brickBurst(2, 3), () => w.cakeBurst(2, 3), () => w.icingBurst(2, 3), () => w.stoneBurst(2, 3) };
			for (int i = 0; i < bursts.Length; i++)
			{
				// Clearing before each burst keeps the counts from adding up.
				w.particles.Clear();
				bursts[i]();
				counts[i] = w.particles.Count;
			}
			Assert.Equal(new int[] { 9, 6, 5, 12, 5, 4, 6, 6 }, counts);
			Entity.drawAll(w.particles, w);
			// Only the last burst's 6 particles are left to draw, each as one SpriteUV.
			Assert.Equal(6, w.scene.Children.Count);
			foreach (SpriteUV s in w.scene.Children)
			{
				Assert.Equal(new Vector2(16, 16), s.Quad.S);
				// Column 2 at 64 pixels spans x 128 to 191.
				Assert.InRange(s.Position.X, 128, 191);
				Assert.InRange(s.Position.Y, 256, 319);
			}
		}

		private class Frame : GameFrameInterface
		{
			public void draw(World w, int frame, bool focus) { }
			public void update(World w, int frame) { }
		}

		[Fact]
		public void worldScreenStackPopsTheTop()
		{
			World w = world();
			Frame bottom = new Frame(), top = new Frame();
			w.frames.Add(bottom);
			w.frames.Add(top);
			w.pop();
			Assert.Equal(new GameFrameInterface[] { bottom }, w.frames);
		}

		private static SpriteUV pose(int time, bool flip, int animation = 0)
		{
			Game.link();
			Scene scene = new Scene();
			// data("") ends in a separator, which is trimmed and added back so the model gets one
			// directory ending in a slash; the pose is drawn at x 200.
			new PSMSpriterModel(data("").TrimEnd('/') + "/", "model.scml").draw(0, 200, 100, 1, flip, animation, Vector4.One, time, scene);
			Assert.Equal(2, scene.Children.Count);
			return (SpriteUV)scene.Children[0];
		}

		[Fact]
		public void spriterTweensBetweenKeysWithTheirSpinAndWrapsTime()
		{
			SpriteUV s = pose(250, false);
			// At time 250 the pose is half-way between its keys.
			Assert.Equal(new float[] { 250, 120, 2, 2, 0.25f, 0 }, new float[] { s.Position.X, s.Position.Y, s.Scale.X, s.Scale.Y, s.Pivot.X, s.Pivot.Y }, new FloatEquality());
			// Spin 1 turns on from 350 to 90 + 360.
			Assert.Equal(400 * System.MathF.PI / 180, s.Angle, 3);
			Assert.Equal(new Vector2(32, 16), s.Quad.S);
			// From the last key back to the first, with spin -1: 90 down to 350 - 360.
			SpriteUV back = pose(750, false);
			// Time 750 tweens from the last key back to the first and lands at the same x, 250.
			Assert.Equal(250, back.Position.X, 3);
			Assert.Equal(40 * System.MathF.PI / 180, back.Angle, 3);
			// Time 1250 wraps round to the pose at 250.
			Assert.Equal(s.Position, pose(1250, false).Position);
			// Dot decimals are read the same under a comma culture.
			Assert.Equal(s.Pivot, commaDecimals(() => pose(250, false)).Pivot);
			// Toward a key whose object has no file, the pose stays as it is.
			Assert.Equal(new Vector2(220, 110), pose(250, false, 1).Position);
		}

		[Fact]
		public void spriterFlipMirrorsThePose()
		{
			SpriteUV s = pose(250, true);
			// Flipping mirrors about x 200: 250 becomes 150, pivot 0.25 becomes 0.75, and the 400
			// degree angle, 40 once turned round, becomes -40.
			Assert.Equal(150, s.Position.X, 3);
			Assert.Equal(0.75f, s.Pivot.X, 3);
			Assert.Equal(-40 * System.MathF.PI / 180, s.Angle, 3);
			Assert.True(s.FlipU);
		}
	}

	public class FloatEquality : IEqualityComparer<float>
	{
		/// <summary>
		/// Floats within 0.001 count as equal; GetHashCode returns 0 for every value, so values
		/// counted equal also hash alike.
		/// </summary>
		public bool Equals(float a, float b) { return System.Math.Abs(a - b) < 0.001f; }
		public int GetHashCode(float f) { return 0; }
	}
}
