/*
 * Declares the hooks for entities: behaviours act on an entity and queue removals in the lists
 * passed in, and renderers draw it.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using System.Collections.Generic;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace EntityEngine {
	public interface Behaviour { 
		void Perform(Entity e, World w, List<Behaviour> removeBehaviour, List<Entity> removeEntity, int delta);
	}
	
	public interface Renderer {
		void draw (Entity e, World w);	
	}
	
	public class UVSpriteRenderer: Renderer {
		private TextureInfo tif;
		
		public UVSpriteRenderer (TextureInfo tif) {
			this.tif = tif;
		}
		
		public void draw(Entity e, World wo) {
			
			// Each call makes a new sprite, sized to the entity, centred on its position, rotated
			// by rot and added to the world's scene.
			SpriteUV s = new SpriteUV(tif); 
			s.Quad.S = new Vector2(e.w,e.h);
			s.Position = new Vector2(e.x,e.y);
			s.CenterSprite();
			s.Rotate(e.rot);
			wo.scene.AddChild(s); 
			
		}
	}
	
	
}
