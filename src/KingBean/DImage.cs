/*
 * Wraps one texture and adds it to a scene as a sprite drawn at its pixel size.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace KingBean
{
	public class DImage {

		private TextureInfo tif;
		public bool center = false;
		
		public DImage (string image) {
			tif = new TextureInfo(image);
		}
		
		public void draw (int x, int y, Scene scene) {
			SpriteUV s = new SpriteUV(tif);
			s.Quad.S = new Vector2(tif.Texture.Width,tif.Texture.Height);
			s.Position = new Vector2(x,y);
			// Anchor (0.5, 0) centres the image horizontally on x and keeps its bottom edge at y.
			if(center) s.CenterSprite(new Vector2(0.5f,0.0f));
			scene.AddChild(s);
		}
	}
	
}
