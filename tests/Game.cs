using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KingBean.Tests
{
	/// <summary>
	/// The built program, run as its user runs it: standard input is the gamepad, and its screen,
	/// sound and music lines are read back.
	/// </summary>
	public class Game : IDisposable
	{
		private Process process;
		public List<string> lines = new List<string>();

		/// <summary>
		/// Links /Application to src/KingBean and makes /Documents, as the README's start command
		/// does.
		/// </summary>
		public static void link()
		{
			string dir = AppContext.BaseDirectory;
			while (!Directory.Exists(Path.Combine(dir, "src", "KingBean")))
				dir = Path.GetDirectoryName(dir);
			string app = Path.Combine(dir, "src", "KingBean");
			FileSystemInfo info = new DirectoryInfo("/Application");
			if (info.LinkTarget != app)
			{
				if (info.Exists) info.Delete();
				Directory.CreateSymbolicLink("/Application", app);
			}
			Directory.CreateDirectory("/Documents");
		}

		public static void emptyDocuments()
		{
			link();
			foreach (string file in Directory.GetFiles("/Documents"))
				File.Delete(file);
		}

		public Game()
		{
			link();
			ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "KingBean.dll"));
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			process = Process.Start(start);
			process.OutputDataReceived += (sender, e) =>
			{
				if (e.Data == null) return;
				lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); }
			};
			process.BeginOutputReadLine();
		}

		public int mark
		{
			get { lock (lines) return lines.Count; }
		}

		public List<string> since(int from)
		{
			lock (lines) return lines.Skip(from).ToList();
		}

		/// <summary>
		/// The index of the first line from `from` on that matches, waiting up to 30 s for it.
		/// </summary>
		public int waitFor(Func<string, bool> match, int from)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			lock (lines)
			{
				for (int i = from; ; i++)
				{
					while (i >= lines.Count)
					{
						Assert.True(DateTime.Now < end, "not shown: " + string.Join("\n", lines.Skip(from).Select(l => l.Length > 200 ? l.Substring(0, 200) : l)));
						Monitor.Wait(lines, 200);
					}
					if (match(lines[i])) return i;
				}
			}
		}

		public int waitScreen(string shown, int from)
		{
			return waitFor(l => l.StartsWith("screen:") && l.Contains(shown), from);
		}

		/// <summary>
		/// Holds the buttons until the next line.
		/// </summary>
		public void hold(string buttons)
		{
			process.StandardInput.WriteLine(buttons);
		}

		/// <summary>
		/// Holds the buttons for one frame.
		/// </summary>
		public void press(string buttons)
		{
			hold(buttons);
			hold("");
		}

		/// <summary>
		/// Presses once the bean stands idle and waits until its move has ended (with the bean
		/// shown as `until`); returns where the move's lines start.
		/// </summary>
		public int move(string buttons, string until = "bean/idle.png")
		{
			waitScreen("bean/idle.png", lastScreen());
			int pressed = mark;
			press(buttons);
			waitScreen(until, waitFor(l => l.StartsWith("screen:") && !l.Contains("bean/idle.png"), pressed));
			return pressed;
		}

		public int lastScreen()
		{
			lock (lines) return lines.FindLastIndex(l => l.StartsWith("screen:"));
		}

		/// <summary>
		/// The tile count on the newest screen.
		/// </summary>
		public int tiles()
		{
			string screen;
			lock (lines) screen = lines[lastScreen()];
			int at = screen.IndexOf("tiles.png[") + 10;
			return int.Parse(screen.Substring(at, screen.IndexOf(']', at) - at));
		}

		public void toMenu()
		{
			waitScreen("\"Press Start\"", 0);
			int from = mark;
			press("start");
			waitScreen("words/play.png", from);
		}

		/// <summary>
		/// From the menu, Play and then the level that the level select opens on.
		/// </summary>
		public void toLevel()
		{
			toMenu();
			press("cross");
			waitScreen("words/level.png", 0);
			int from = mark;
			press("cross");
			waitScreen("bean/idle.png", from);
		}

		public void Dispose()
		{
			process.StandardInput.Close();
			if (!process.WaitForExit(10000)) process.Kill();
		}
	}
}
