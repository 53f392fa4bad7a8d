/*
 * End-to-end tests that run the built game through Game, pressing buttons on its standard input
 * and waiting for its screen:, sound: and music: lines. Each test first empties /Documents, or
 * writes a settings file naming a level number, so that no saved state carries over between runs.
 * The level tests then count the tiles on the newest screen to see blocks go.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace KingBean.Tests
{
	/// <summary>
	/// The program's jobs, each played through the built program from its standard input.
	/// </summary>
	public class ProgramTests
	{
		/// <summary>
		/// The sound the level select plays when it moves to another level.
		/// </summary>
		private const string tick = "sound: Resources/sounds/tick.wav";

		private static void startAt(int level)
		{
			Game.emptyDocuments();
			// The second line is the level; the two True lines are the music and narration
			// settings, which the settings test reads back as False once it has turned both off.
			File.WriteAllLines("/Documents/settings.txt", new string[] { "MAGIC!", level + "", "True", "True", "MAGIC!" });
		}

		[Fact]
		public void startUpShowsLogoThenSplashAndStartOpensTheMenuWithMusic()
		{
			Game.emptyDocuments();
			using (Game game = new Game())
			{
				// Select held while it loads brings the waffle bean.
				game.hold("select");
				int logo = game.waitScreen("logo/logo.png", 0);
				int music = game.waitFor(l => l == "music: Resources/audio/track1.mp3", logo);
				Assert.Contains("waffle/", game.since(game.waitScreen("\"Press Start\"", music))[0]);
				game.toMenu();
				// The menu's three entries appear in this order on one screen line.
				Assert.Contains(game.since(0), l => l.Contains("words/play.png words/howto.png words/settings.png".Replace("words/", "Resources/words/")));
			}
		}

		[Fact]
		public void settingsToggleMusicAndNarrationAndAreKeptForTheNextStart()
		{
			Game.emptyDocuments();
			using (Game game = new Game())
			{
				game.toMenu();
				game.press("down");
				game.press("down");
				// Two downs reach the settings entry.
				game.press("cross");
				int from = game.waitScreen("Resources/words/music.png", 0);
				game.press("cross");
				from = game.waitFor(l => l == "music stopped", from);
				// Turning music off stops the track and marks its entry with x.png.
				game.waitScreen("Resources/words/x.png", from);
				// The next entry is toggled, then the last one returns to the menu.
				game.press("down");
				game.press("cross");
				game.press("down");
				game.press("cross");
				game.waitScreen("Resources/words/play.png", from);
			}
			// The settings file is written with level 0 and both toggles off.
			Assert.Equal(new string[] { "MAGIC!", "0", "False", "False", "MAGIC!" }, File.ReadAllLines("/Documents/settings.txt"));
			using (Game game = new Game())
			{
				game.toMenu();
				// With music off, a new start plays no track.
				Assert.DoesNotContain(game.since(0), l => l.StartsWith("music:"));
			}
		}

		[Fact]
		public void levelOnePlayedToItsLastBeanIsStoredAndOpensLevelTwo()
		{
			Game.emptyDocuments();
			using (Game game = new Game())
			{
				game.toMenu();
				game.press("cross");
				game.waitScreen("Resources/words/level.png", 0);
				int from = game.mark;
				game.press("right");
				// Half a second is left for a tick; level 2 is not open yet, so right does
				// nothing.
				Thread.Sleep(500);
				Assert.DoesNotContain(tick, game.since(from));
				game.press("cross");
				game.waitScreen("bean/idle.png", from);
				game.move("right");
				game.move("right");
				game.move("right");
				// Three steps right and a climb reach the last bean and complete the level.
				from = game.move("up", "Resources/words/completed.png");
				Assert.Contains("sound: Resources/sounds/bean.wav", game.since(from));
				game.press("cross");
				from = game.waitScreen("Resources/words/level.png", from);
				string[] score = File.ReadAllLines("/Documents/score.txt");
				Assert.Equal("True", score[1]);
				Assert.Equal("4", score[40]);
				game.press("right");
				// Once level 1 is complete, right ticks and the next screen shows a move count of
				// 0 and 2.
				game.waitScreen("Resources/words/moves.png Resources/numbers/0.png Resources/numbers/2.png", game.waitFor(l => l == tick, from));
			}
		}

		[Fact]
		public void tutorialNarratesEachLineWhileItsSoundPlaysAndReturnsToTheMenu()
		{
			Game.emptyDocuments();
			// Each marker names a text file; its line i is narrated by the sound marker-(i+1).wav
			// and then shown in quotes.
			string[] markers = { "1-5", "2-5", "4-5", "7-5" };
			using (Game game = new Game())
			{
				game.toMenu();
				game.press("down");
				game.press("cross");
				int from = 0;
				// Each marker's lines play in full, before the bean walks on to the next one.
				foreach (string marker in markers)
				{
					if (marker == "2-5") game.move("right");
					if (marker == "4-5") { game.move("cross"); game.move("right"); game.move("right"); }
					if (marker == "7-5") { game.move("up"); game.move("right"); game.move("right"); }
					string[] text = File.ReadAllLines("/Application/Resources/tutorial/" + marker + ".txt");
					for (int i = 0; i < text.Length; i++)
					{
						from = game.waitFor(l => l == "sound: Resources/tutorial/" + marker + "-" + (i + 1) + ".wav", from);
						from = game.waitScreen("\"" + text[i] + "\"", from);
					}
					// A screen with no quoted text shows the narration has closed before the bean
					// moves on.
					from = game.waitFor(l => l.StartsWith("screen:") && !l.Contains("\""), from);
				}
				// Square with a direction drops a block, as the grass test also shows.
				game.move("square right");
				game.move("up");
				game.move("right");
				game.move("right");
				game.move("right", "Resources/words/completed.png");
				from = game.mark;
				game.press("cross");
				game.waitScreen("Resources/words/play.png", from);
			}
		}

		[Fact]
		public void pauseRestartsTheLevelFromNoMovesAndReturnsToTheLevelSelect()
		{
			Game.emptyDocuments();
			using (Game game = new Game())
			{
				game.toLevel();
				game.move("right");
				// One move turns the count to 0 and 1.
				Assert.Contains("Resources/words/moves.png Resources/numbers/0.png Resources/numbers/1.png", game.since(game.lastScreen())[0]);
				game.press("start");
				int from = game.waitScreen("Resources/words/resume.png", 0);
				game.press("down");
				// One down picks restart, which passes the loading screen and resets the count to
				// 0 and 0.
				game.press("start");
				game.waitScreen("Resources/words/moves.png Resources/numbers/0.png Resources/numbers/0.png", game.waitScreen("Resources/words/loading.png", from));
				game.press("start");
				from = game.waitScreen("Resources/words/resume.png", from);
				game.press("down");
				game.press("down");
				// Two downs pick the entry that returns to the level select.
				game.press("start");
				game.waitScreen("Resources/words/level.png", from);
			}
		}

		[Fact]
		public void grassRulesBreakPushBurstAndFall()
		{
			startAt(1);
			using (Game game = new Game())
			{
				game.toLevel();
				// Level 1 opens with 43 tiles; each burst below takes tiles away.
				Assert.Equal(43, game.tiles());
				// A breakable rock bursts with what sits on it.
				Assert.Contains("sound: Resources/sounds/boosh.wav", game.since(game.move("cross")));
				// The punch takes two tiles: the rock and what sits on it.
				Assert.Equal(41, game.tiles());
				game.move("right");
				// A dropped grass block bursts.
				Assert.Contains(game.since(game.move("square right")), l => l.Contains("Resources/grass1.png"));
				Assert.Equal(40, game.tiles());
				game.move("right");
				game.move("square right");
				Assert.Equal(39, game.tiles());
				// The pushed rock landed one cell on: the bean climbs it.
				Assert.Contains("sound: Resources/sounds/jump.wav", game.since(game.move("up")));
				int from = game.move("right");
				// Walking off an edge shows the fall pose and plays the landing sound.
				Assert.Contains(game.since(from), l => l.Contains("bean/fall.png"));
				Assert.Contains("sound: Resources/sounds/land.wav", game.since(from));
			}
		}

		[Fact]
		public void castleBricksStayWhenPunched()
		{
			startAt(13);
			using (Game game = new Game())
			{
				game.toLevel();
				Assert.Equal(44, game.tiles());
				var punch = game.since(game.move("cross"));
				// This punch plays donk, not boosh, shows a skull and takes one tile away.
				Assert.Contains("sound: Resources/sounds/donk.wav", punch);
				Assert.DoesNotContain("sound: Resources/sounds/boosh.wav", punch);
				Assert.Contains(punch, l => l.Contains("Resources/skull.png"));
				Assert.Equal(43, game.tiles());
				game.move("up");
			}
		}

		[Fact]
		public void cakePotCooksOnceAndBombsClearInAChain()
		{
			startAt(26);
			using (Game game = new Game())
			{
				game.toLevel();
				Assert.Equal(45, game.tiles());
				// Cooking shows smoke and takes one tile away.
				Assert.Contains(game.since(game.move("cross")), l => l.Contains("Resources/smoke"));
				Assert.Equal(44, game.tiles());
				// Waits for the smoke to clear, so the next check sees only new smoke.
				game.waitFor(l => l.StartsWith("screen:") && !l.Contains("Resources/smoke"), game.lastScreen());
				// The cake beside the pot is cooked already, so no more smoke rises.
				var again = game.since(game.move("cross"));
				Assert.Contains("sound: Resources/sounds/donk.wav", again);
				Assert.DoesNotContain(again, l => l.Contains("Resources/smoke"));
				game.move("up");
				game.move("right");
				game.move("right");
				Assert.Contains("sound: Resources/sounds/boom.wav", game.since(game.move("cross")));
				// One punch sets off the bomb chain, which leaves 38 tiles.
				Assert.Equal(38, game.tiles());
			}
		}
	}
}
