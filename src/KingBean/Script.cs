/*
 * Plays a scripted sequence with one voice clip per text line, showing each line as a label until
 * its clip stops.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace KingBean
{
	public class Script {
		
		private string[] text;
		private Sound[] sounds;
		private SoundPlayer[] soundPlayers;
		
		private int scriptIndex = -1;
		
		public Script (string level, int x, int y) {
			// For x 2 and y 3 the text is 2-3.txt under the level folder, and line i is voiced by
			// 2-3-(i+1).wav, so every line needs its own clip.
			string file = "/Application/Resources/"+level+"/"+x+"-"+y+".txt";
			if(!System.IO.File.Exists(file)) {
            	throw new System.IO.FileNotFoundException("Failed to load script.",file);
			}
			
			text = System.IO.File.ReadAllLines (file);
			sounds = new Sound[text.Length];
			soundPlayers = new SoundPlayer[text.Length];
			for(int i =0; i < text.Length; i++) {
				sounds[i] = new Sound("/Application/Resources/"+level+"/"+x+"-"+y+"-"+(i+1)+".wav");
				soundPlayers[i] = sounds[i].CreatePlayer();
			
			}
		}
		
		public void stop() {
			for(int i = 0; i < text.Length; i++) {
				if(soundPlayers[i].Status == SoundStatus.Playing) soundPlayers[i].Stop();
			}
		}
		
		public bool draw (Scene scene, FontMap fm, int x, int y) {
			if (scriptIndex == -1 || soundPlayers[scriptIndex].Status == SoundStatus.Stopped) {
				scriptIndex++;
				if(scriptIndex == text.Length) return true;
				soundPlayers[scriptIndex].Play();
			}
			var l = new Label(text[scriptIndex], fm);
			l.Position = new Vector2(x, y);
			scene.AddChild(l);
			return false;
		}
		
		public void destroy() {
			for(int i = 0; i < text.Length; i ++) {
				sounds[i].Dispose();
				soundPlayers[i].Dispose();
			}
			text = null;
		}
		
		
	}
}
