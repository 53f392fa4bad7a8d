// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Environment and .Core.Input): no
// device. The gamepad is standard input, read line by line on a thread of its own; each line
// names the buttons held from then on (an empty line releases them all).
using System;
using System.Collections.Concurrent;
using System.Threading;
using Sce.PlayStation.Core.Input;

namespace Sce.PlayStation.Core.Input
{
	[Flags]
	public enum GamePadButtons
	{
		Left = 1,
		Up = 2,
		Right = 4,
		Down = 8,
		Square = 16,
		Cross = 32,
		Circle = 64,
		Triangle = 128,
		Start = 256,
		Select = 512
	}
}

namespace Sce.PlayStation.Core.Environment
{
	public static class SystemEvents
	{
		public static GamePadButtons Held;
		public static GamePadButtons Pressed;

		private static BlockingCollection<string> lines;
		private static bool ended;

		private static void read()
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
				lines.Add(line);
			ended = true;
		}

		/// <summary>
		/// Takes the next waiting line, if there is one: its buttons are Down until the next line
		/// is taken, and pressed for this frame alone. Once input has ended and every line is
		/// taken, the program ends as the system's close would.
		/// </summary>
		public static void CheckEvents()
		{
			if (lines == null)
			{
				lines = new BlockingCollection<string>();
				Thread t = new Thread(read);
				t.IsBackground = true;
				t.Start();
			}
			bool over = ended;
			string line;
			if (lines.TryTake(out line))
			{
				Held = 0;
				foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
				{
					GamePadButtons b;
					if (Enum.TryParse(word, true, out b) && Enum.IsDefined(b))
						Held |= b;
				}
				Pressed = Held;
			}
			else if (over)
			{
				System.Environment.Exit(0);
			}
			else
			{
				Pressed = 0;
			}
		}
	}
}
