// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Audio): no speaker. Playing
// prints "sound: <path>" or "music: <path>"; a sound plays for its WAV header's length.
using System;
using System.Diagnostics;
using System.IO;

namespace Sce.PlayStation.Core.Audio
{
	/// <summary>
	/// Sound walks its RIFF chunks once when it is made, and SoundPlayer times play with a
	/// stopwatch that Play restarts and Stop resets, so Status reads Playing only until that length
	/// passes, and never when no length was read. BgmPlayer keeps no playing state and ignores Loop
	/// and Volume.
	/// </summary>
	public enum SoundStatus
	{
		Playing,
		Stopped
	}

	public class Sound : IDisposable
	{
		public string FileName;
		public long LengthMs;

		public Sound(string fileName)
		{
			if (!File.Exists(fileName))
				throw new FileNotFoundException("Sound not found.", fileName);
			FileName = fileName;
			// RIFF chunks follow the 12-byte header: "fmt " holds the byte rate at offset 8 of
			// its body, "data" holds the samples.
			byte[] b = File.ReadAllBytes(fileName);
			long byteRate = 0;
			for (int i = 12; i + 8 <= b.Length; i += 8 + BitConverter.ToInt32(b, i + 4))
			{
				string id = System.Text.Encoding.ASCII.GetString(b, i, 4);
				if (id == "fmt ")
					byteRate = BitConverter.ToInt32(b, i + 16);
				else if (id == "data" && byteRate > 0)
					LengthMs = BitConverter.ToInt32(b, i + 4) * 1000L / byteRate;
			}
		}

		public SoundPlayer CreatePlayer()
		{
			return new SoundPlayer(this);
		}

		public void Dispose()
		{
		}
	}

	public class SoundPlayer : IDisposable
	{
		private Sound sound;
		private Stopwatch clock = new Stopwatch();

		public SoundPlayer(Sound sound)
		{
			this.sound = sound;
		}

		public SoundStatus Status
		{
			get { return clock.IsRunning && clock.ElapsedMilliseconds < sound.LengthMs ? SoundStatus.Playing : SoundStatus.Stopped; }
		}

		public void Play()
		{
			Console.WriteLine("sound: " + Shown.Path(sound.FileName));
			clock.Restart();
		}

		public void Stop()
		{
			clock.Reset();
		}

		public void Dispose()
		{
		}
	}

	public class Bgm : IDisposable
	{
		public string FileName;

		public Bgm(string fileName)
		{
			if (!File.Exists(fileName))
				throw new FileNotFoundException("Music not found.", fileName);
			FileName = fileName;
		}

		public BgmPlayer CreatePlayer()
		{
			return new BgmPlayer(this);
		}

		public void Dispose()
		{
		}
	}

	public class BgmPlayer : IDisposable
	{
		private Bgm bgm;
		public bool Loop;
		public float Volume;

		public BgmPlayer(Bgm bgm)
		{
			this.bgm = bgm;
		}

		public void Play()
		{
			Console.WriteLine("music: " + Shown.Path(bgm.FileName));
		}

		public void Stop()
		{
			Console.WriteLine("music stopped");
		}

		public void Dispose()
		{
		}
	}
}
