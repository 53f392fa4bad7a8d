/*
 * Tests that AppMain loads well-formed score and settings files, and that when a file is short,
 * has a wrong marker or holds an unparsable value, it is overwritten with lines built from the
 * values in memory.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace KingBean.Tests
{
	/// <summary>
	/// AppMain's own readers of score.txt and settings.txt.
	/// </summary>
	public class SavedDataTests
	{
		private static string[] score(string completed, string moves)
		{
			// Layout: indices 0 and 79 hold the marker, 1–39 the completed flags and 40–78 the
			// move counts. For example, i = 1 fills s[1] and s[40].
			string[] s = new string[80];
			for (int i = 1; i < 40; i++)
			{
				s[i] = completed;
				s[i + 39] = moves;
			}
			s[0] = s[79] = "MAGIC!";
			return s;
		}

		[Fact]
		public void aBadScoreFileIsRewrittenFromMemoryAndAGoodOneIsRead()
		{
			Game.emptyDocuments();
			string[] memory = score("False", "7");
			string[] wrongMarker = score("False", "7");
			wrongMarker[0] = "MAGIC?";
			string[] unparsable = score("False", "7");
			unparsable[5] = "yes";
			// Dropping the first line leaves 79 lines with no leading marker.
			foreach (string[] bad in new string[][] { memory.Skip(1).ToArray(), wrongMarker, unparsable })
			{
				// Memory is reset to false and 7 so that the rewritten file must equal memory.
				for (int i = 0; i < 39; i++)
				{
					AppMain.completed[i] = false;
					AppMain.moves[i] = 7;
				}
				File.WriteAllLines("/Documents/score.txt", bad);
				AppMain.loadSavedData();
				Assert.Equal(memory, File.ReadAllLines("/Documents/score.txt"));
			}
			File.WriteAllLines("/Documents/score.txt", score("True", "12"));
			AppMain.loadSavedData();
			Assert.True(AppMain.completed.All(c => c));
			Assert.True(AppMain.moves.All(m => m == 12));
		}

		[Fact]
		public void aBadSettingsFileIsRewrittenFromMemoryAndAGoodOneIsRead()
		{
			Game.emptyDocuments();
			string[] good = { "MAGIC!", "5", "False", "True", "MAGIC!" };
			File.WriteAllLines("/Documents/settings.txt", good);
			AppMain.loadSettingsData();
			// Deleting the file first shows that saveSettings writes it only from the settings
			// just loaded.
			File.Delete("/Documents/settings.txt");
			AppMain.saveSettings();
			Assert.Equal(good, File.ReadAllLines("/Documents/settings.txt"));
			foreach (string[] bad in new string[][] { good.Take(4).ToArray(), new string[] { "MAGIC", "5", "False", "True", "MAGIC!" }, new string[] { "MAGIC!", "five", "False", "True", "MAGIC!" } })
			{
				File.WriteAllLines("/Documents/settings.txt", bad);
				AppMain.loadSettingsData();
				Assert.Equal(good, File.ReadAllLines("/Documents/settings.txt"));
			}
		}
	}
}
