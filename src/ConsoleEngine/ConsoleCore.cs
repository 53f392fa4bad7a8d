/*
 * Batches tile-sheet sprites for one frame into two GameEngine2D sprite lists, one for the normal
 * sheet and one for the big sheet, with positions measured from the top left of the screen. The
 * sheets are loaded with loadSprites and loadSpritesBig, initFrame then starts fresh lists, the
 * draw calls append tiles, and addToScene hands both lists to a scene. Drawing before initFrame
 * finds a null list.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace ConsoleEngine
{
	public class ConsoleCore {
	
		/// <summary>
		/// Screen size in pixels; height is used to flip y so callers measure downward from the top
		/// edge.
		/// </summary>
		public int width = 960;
		public int height = 544;
		public int tile_s = 64;
		public int tile_s_b = 128;
		
		private int tile_horiz_count;
		private int tile_vert_count;
		private int tile_horiz_count_big;
		private int tile_vert_count_big;
		
		
		
		/// <summary>
		/// Static, so every instance shares the sheets loaded last.
		/// </summary>
		private static TextureInfo tiles;
		private static TextureInfo tilesBig;
		
		private RawSpriteTileList spriteTileList;
		private RawSpriteTileList spriteTileListBig;
		
		public ConsoleCore () {
			
		}
		
		public void loadSprites (string file,int horizontal_count, int vertical_count) {
			tile_horiz_count = horizontal_count;
			tile_vert_count = vertical_count;
			tiles = new TextureInfo(new Texture2D(file,false),new Vector2i(horizontal_count,vertical_count));
			tiles.Texture.SetFilter(TextureFilterMode.Disabled);
		}
		
		public void loadSpritesBig (string file,int horizontal_count, int vertical_count) {
			tile_horiz_count_big = horizontal_count;
			tile_vert_count_big = vertical_count;
			tilesBig = new TextureInfo(new Texture2D(file,false),new Vector2i(horizontal_count,vertical_count));
			tilesBig.Texture.SetFilter(TextureFilterMode.Disabled);
		}
		
		public void drawSprite (int x, int y, int sx, int sy, bool xflip, bool yflip) {
			drawSprite(x,y,sx,sy,tile_s,tile_s,xflip,yflip);
		}
		
		
		public void drawSprite (int x, int y, int sx, int sy, int dw, int dh, bool xflip, bool yflip) {
			// Both axes are flipped: with height 544, y 0 and dh 64 the tile spans 480 to 544, the
			// top edge, and the sheet row becomes tile_vert_count - 1 - sy, counted from the other
			// end.
			RawSpriteTile s = new RawSpriteTile (new TRS(new Bounds2(new Sce.PlayStation.Core.Vector2(x,(height - dh -y)),new Sce.PlayStation.Core.Vector2(x+dw,(height-y)))), new Vector2i(sx,(tile_vert_count - 1 -sy)),xflip,yflip);
			spriteTileList.Sprites.Add(s);
		}
		
		public void drawSprite (int x, int y, int n) {
			// Index n runs row by row: with 4 tiles per row, n 5 gives sx 1 and sy 1; loadSprites
			// must come first, or the row count is zero.
			drawSprite(x,y,n % tile_horiz_count, n / tile_horiz_count,false,false);
		}
		
		public void drawSprite (int x, int y, int sx, int sy) {
			drawSprite(x,y,sx,sy,false,false);
		}
		
		
		public void drawSpriteBig (int x, int y, int sx, int sy, bool xflip, bool yflip) {
			RawSpriteTile s = new RawSpriteTile (new TRS(new Bounds2(new Sce.PlayStation.Core.Vector2(x,(height - tile_s_b -y)),new Sce.PlayStation.Core.Vector2(x+tile_s_b,(height-y)))), new Vector2i(sx,(tile_vert_count_big - 1 -sy)),xflip,yflip);
			spriteTileListBig.Sprites.Add(s);
		}
		
		public void drawSpriteBig (int x, int y, int sx, int sy) {
			drawSpriteBig(x,y,sx,sy,false,false);
		}
		
		public void initFrame () {
			spriteTileList = new RawSpriteTileList(tiles);
			spriteTileListBig = new RawSpriteTileList(tilesBig);
		}
		
		public void addToScene (Scene scene) {
			scene.AddChild(spriteTileList);
			scene.AddChild(spriteTileListBig);
		}
		
		
	}
}
