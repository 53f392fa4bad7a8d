/*
 * Spawns debris sprites for a grid of 64-pixel cells and keeps them in the particles list. The
 * class also holds a list of game frames and the scene it was built with. The constructor loads
 * every sprite texture once. Each do* method then builds one Entity from one of those textures and
 * places it at a random point inside the cell given by column x and row y. It gives the entity a
 * random tilt and starting velocity, attaches a VeclocityBehaviour and appends it to particles.
 * The *Burst methods call these in fixed counts to make one effect per material, and all
 * randomness comes from the shared r.
 */
using System;
using System.Collections.Generic;
using ConsoleEngine;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace EntityEngine
{
	public class World
	{
		/// <summary>
		/// One generator shared by every spawn method, so successive particles draw successive
		/// values from a single sequence.
		/// </summary>
		public Random r = new Random();
		TextureInfo grass1;
		TextureInfo grass2;
		TextureInfo leaf;
		
		TextureInfo rock1;
		TextureInfo rock2;
		TextureInfo rock3;
		
		TextureInfo crumb1;
		TextureInfo crumb2;
		TextureInfo crumb3;
		TextureInfo brick;
		TextureInfo icing1;
		TextureInfo icing2;
		TextureInfo stone1;
		TextureInfo stone2;
		TextureInfo skull;
		TextureInfo bone;
		TextureInfo fire1;
		TextureInfo fire2;
		TextureInfo fire3;
		TextureInfo smoke1;
		TextureInfo smoke2;
		TextureInfo pot;
		public int xoffset;
		public int yoffset;
		public float floater;
		public ConsoleCore console;
		
		/// <summary>
		/// pop removes the last-added element, so the list is used as a stack.
		/// </summary>
		public List<GameFrameInterface> frames = new List<GameFrameInterface>();
		
		
		public Scene scene;
		
		public void pop(){
			// On an empty list Count-1 is -1 and RemoveAt throws ArgumentOutOfRangeException, so
			// pop must only follow at least one added frame.
			frames.RemoveAt(frames.Count-1);
		}
		
		/// <summary>
		/// Spawned entities accumulate here; nothing in this class removes them or advances them.
		/// </summary>
		public List<Entity> particles = new List<Entity>();
		
		public World (Scene s)
		{
			// The scene is only stored; the spawn methods work solely on particles.
			scene = s;
			
			// Every texture is loaded once here and shared by all renderers built later, so
			// spawning a particle does no file loading.
			grass1 = new TextureInfo ("/Application/Resources/grass1.png");
			grass2 = new TextureInfo ("/Application/Resources/grass2.png");
			leaf = new TextureInfo ("/Application/Resources/leaf.png");
			
			rock1 = new TextureInfo ("/Application/Resources/rock1.png");
			rock2 = new TextureInfo ("/Application/Resources/rock2.png");
			rock3 = new TextureInfo ("/Application/Resources/rock3.png");
			
			crumb1 = new TextureInfo ("/Application/Resources/crumbs1.png");
			crumb2 = new TextureInfo ("/Application/Resources/crumbs2.png");
			crumb3 = new TextureInfo ("/Application/Resources/crumbs3.png");
			
			brick = new TextureInfo ("/Application/Resources/brick.png");
			
			icing1 = new TextureInfo ("/Application/Resources/icing1.png");
			icing2 = new TextureInfo ("/Application/Resources/icing2.png");
			
			stone1 = new TextureInfo ("/Application/Resources/stone1.png");
			stone2 = new TextureInfo ("/Application/Resources/stone2.png");
			
			skull = new TextureInfo ("/Application/Resources/skull.png");
			bone = new TextureInfo ("/Application/Resources/bone.png");
			
			fire1 = new TextureInfo ("/Application/Resources/fire1.png");
			fire2 = new TextureInfo ("/Application/Resources/fire2.png");
			fire3 = new TextureInfo ("/Application/Resources/fire3.png");
			
			smoke1 = new TextureInfo ("/Application/Resources/smoke1.png");
			smoke2 = new TextureInfo ("/Application/Resources/smoke2.png");
			
			pot = new TextureInfo ("/Application/Resources/pot.png");
		}
		
		public void grassBurst(int x,int y){
			// Each pass spawns one grass1, one grass2 and one leaf piece, so a burst adds 9
			// particles.
			for (int i = 0; i < 3;i++){
				dograss1(x,y);
				dograss2(x,y);
				doleaf(x,y);
			}
		}
		public void doFire(int x, int y){
			Entity e = new Entity(64,64);
			// r.Next(3) returns 0, 1 or 2, so exactly one case runs and each fire texture has an
			// equal chance.
			switch (r.Next(3)) {
				case 0:
					e.addRenderer(new UVSpriteRenderer(fire1));
					break;
				case 1:
					e.addRenderer(new UVSpriteRenderer(fire2));
					break;
				case 2:
					e.addRenderer(new UVSpriteRenderer(fire3));
					break;
			}
			
			// Column x covers pixels x*64 to x*64+63, and r.Next(64) picks 0 to 63 within it; x=3
			// gives 192 to 255.
			e.x = x*64+r.Next(64);
			// Rows are flipped so row 0 sits highest: y=2 gives (7-2)*64=320 plus 0 to 63, that is
			// 320 to 383, while rows above 7 give negative positions.
			e.y = (7-y) * 64 +r.Next(64);
			// Tilt is uniform in [0,60).
			e.rot = (float)r.NextDouble()*60.0f;
			// The difference of two uniform [0,1) draws lies in (-1,1) and clusters near 0, so
			// horizontal speed falls in (-12,12), usually small, with both directions equally
			// likely.
			e.xv = (float)(r.NextDouble()-r.NextDouble())*12.0f;
			// Vertical speed is in [1,7), never zero or negative.
			e.yv = (float)r.NextDouble()* 6.0f + 1.0f;
			// Fire passes (true,true), smoke (false,true) and the pot (true,false); every other
			// piece uses the one-argument form with true.
			e.addBehaviour(new VeclocityBehaviour(true,true));
			particles.Add(e);
		}
		public void doSmoke(int x, int y){
			
			Entity e = new Entity(64,64);
			// r.Next(2) is 0 or 1, so each smoke texture comes up half the time.
			e.addRenderer(new UVSpriteRenderer((r.Next(2)==1?smoke1:smoke2)));
			
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			// Smoke spreads sideways less than fire, within (-4,4).
			e.xv = (float)(r.NextDouble()-r.NextDouble())*4.0f;
			e.yv = (float)r.NextDouble()* 6.0f + 1.0f;
			e.addBehaviour(new VeclocityBehaviour(false,true));
			particles.Add(e);
		}
		public void doPot(int x, int y){
			
			// Entity size differs per material, from 16x16 chips up to the 64x64 fire and smoke
			// pieces.
			Entity e = new Entity(32,20);
			e.addRenderer(new UVSpriteRenderer(pot));
			
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			e.xv = (float)(r.NextDouble()-r.NextDouble())*4.0f;
			e.yv = (float)r.NextDouble()* 6.0f + 1.0f;
			e.addBehaviour(new VeclocityBehaviour(true,false));
			particles.Add(e);
		}
		
		public void doSkull(int x, int y){
			
			Entity e = new Entity(25,18);
			e.addRenderer(new UVSpriteRenderer(skull));
			
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			e.xv = (float)(r.NextDouble()-r.NextDouble())*12.0f;
			e.yv = (float)r.NextDouble()* 6.0f + 1.0f;
			e.addBehaviour(new VeclocityBehaviour(true));
			particles.Add(e);
		}
		public void doBone(int x, int y){
			
			Entity e = new Entity(32,16);
			e.addRenderer(new UVSpriteRenderer(bone));
			
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			e.xv = (float)(r.NextDouble()-r.NextDouble())*12.0f;
			e.yv = (float)r.NextDouble()* 6.0f + 1.0f;
			e.addBehaviour(new VeclocityBehaviour(true));
			particles.Add(e);
		}
		
		public void doBrick(int x, int y){
			
			Entity e = new Entity(24,16);
			e.addRenderer(new UVSpriteRenderer(brick));
			
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			e.xv = (float)(r.NextDouble()-r.NextDouble())*12.0f;
			e.yv = (float)r.NextDouble()* 6.0f + 1.0f;
			e.addBehaviour(new VeclocityBehaviour(true));
			particles.Add(e);
		}
		public void doIcing(int x, int y){
			
			Entity e = new Entity(16,16);
			e.addRenderer(new UVSpriteRenderer((r.Next(2)==1? icing2:icing1)));
			
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			e.xv = (float)(r.NextDouble()-r.NextDouble())*12.0f;
			e.yv = (float)r.NextDouble()* 6.0f + 1.0f;
			e.addBehaviour(new VeclocityBehaviour(true));
			particles.Add(e);
		}
		public void doCrumb(int x, int y){
			
			Entity e = new Entity(32,32);
			switch (r.Next(3)) {
				case 0:
					e.addRenderer(new UVSpriteRenderer(crumb1));
					break;
				case 1:
					e.addRenderer(new UVSpriteRenderer(crumb2));
					break;
				case 2:
					e.addRenderer(new UVSpriteRenderer(crumb3));
					break;
			}
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			e.xv = (float)(r.NextDouble()-r.NextDouble())*12.0f;
			e.yv = (float)r.NextDouble()* 6.0f + 1.0f;
			e.addBehaviour(new VeclocityBehaviour(true));
			particles.Add(e);
		}
		
		public void doStone(int x, int y){
			
			Entity e = new Entity(16,16);
			e.addRenderer(new UVSpriteRenderer((r.Next(2)==1?stone1:stone2)));
			
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			e.xv = (float)(r.NextDouble()-r.NextDouble())*12.0f;
			e.yv = (float)r.NextDouble()* 6.0f + 1.0f;
			e.addBehaviour(new VeclocityBehaviour(true));
			particles.Add(e);
		}
		public void doleaf(int x, int y){
			
			Entity e = new Entity(16,16);
			e.addRenderer(new UVSpriteRenderer(leaf));
			
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			e.xv = (float)(r.NextDouble()-r.NextDouble())*12.0f;
			e.yv = (float)r.NextDouble()* 6.0f + 1.0f;
			e.addBehaviour(new VeclocityBehaviour(true));
			particles.Add(e);
		}
		public void dograss2(int x, int y){
			
			Entity e = new Entity(16,16);
			e.addRenderer(new UVSpriteRenderer(grass2));
			
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			e.xv = (float)(r.NextDouble()-r.NextDouble())*12.0f;
			// grass2 starts with vertical speed in [2,8) and grass1 below in [4,10), both above
			// the [1,7) used by most pieces.
			e.yv = (float)r.NextDouble()* 6.0f + 2.0f;
			e.addBehaviour(new VeclocityBehaviour(true));
			particles.Add(e);
		}
		public void dograss1(int x, int y){
			
			Entity e = new Entity(16,16);
			e.addRenderer(new UVSpriteRenderer(grass1));
			
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			e.xv = (float)(r.NextDouble()-r.NextDouble())*12.0f;
			e.yv = (float)r.NextDouble()* 6.0f + 4.0f;
			e.addBehaviour(new VeclocityBehaviour(true));
			particles.Add(e);
		}
		public void rockBurst(int x,int y){
			// Two passes over the three rock textures give 6 particles.
			for (int i = 0; i < 2;i++){
				dorock1(x,y);
				dorock2(x,y);
				dorock3(x,y);
			}
		}
		public void icingBurst(int x,int y){
			for (int i = 0; i < 6;i++){
				// Six icing pieces, each picking one of the two icing textures at random.
				doIcing(x,y);
			}
		}
		public void stoneBurst(int x,int y){
			for (int i = 0; i < 6;i++){
				doStone(x,y);
			}
		}
		public void skullBurst(int x,int y){
			// One skull plus four bones, 5 particles in all.
			doSkull(x,y);
			for (int i = 0; i < 4;i++){
				doBone(x,y);
			}
		}
		public void cakeBurst(int x,int y){
			
			for (int i = 0; i < 4;i++){
				// Four crumb pieces, each with one of three textures.
				doCrumb(x,y);
			}
		}
		
		public void bombBurst(int x,int y){
			// Six smoke and six fire pieces interleaved, 12 particles, the largest burst in this
			// class.
			for (int i = 0; i < 6;i++){
				doSmoke(x,y);
				doFire(x,y);
			}
		}
		
		public void brickBurst(int x,int y){
			
			for (int i = 0; i < 5;i++){
				// Five brick pieces with identical launch rules.
				doBrick(x,y);
			}
		}
		public void dorock3(int x, int y){
			
			Entity e = new Entity(16,16);
			e.addRenderer(new UVSpriteRenderer(rock3));
			
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			e.xv = (float)(r.NextDouble()-r.NextDouble())*12.0f;
			// Rocks get no minimum vertical speed: rock3 draws from [0,1), rock2 from [0,2) and
			// rock1 from [0,4), so unlike the other pieces they can start at zero.
			e.yv = (float)r.NextDouble();
			e.addBehaviour(new VeclocityBehaviour(true));
			particles.Add(e);
		}
		public void dorock2(int x, int y){
			
			Entity e = new Entity(16,16);
			e.addRenderer(new UVSpriteRenderer(rock2));
			
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			e.xv = (float)(r.NextDouble()-r.NextDouble())*12.0f;
			e.yv = (float)r.NextDouble()*2.0f;
			e.addBehaviour(new VeclocityBehaviour(true));
			particles.Add(e);
		}
		public void dorock1(int x, int y){
			
			Entity e = new Entity(16,16);
			e.addRenderer(new UVSpriteRenderer(rock1));
			
			e.x = x*64+r.Next(64);
			e.y = (7-y) * 64 +r.Next(64);
			e.rot = (float)r.NextDouble()*60.0f;
			e.xv = (float)(r.NextDouble()-r.NextDouble())*12.0f;
			e.yv = (float)r.NextDouble()*4.0f;
			e.addBehaviour(new VeclocityBehaviour(true));
			particles.Add(e);
		}
		
	}
}
