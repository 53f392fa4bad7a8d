/*
 * Holds an entity's position, velocity, hitbox, animation and status fields, plus ordered lists of
 * behaviours and renderers. updateAll runs each entity's behaviours and drawAll hands each entity
 * to its renderers. Behaviours never remove anything directly; they add entities or behaviours to
 * removal lists, and those lists are applied only after the loops finish.
 */
using Sce.PlayStation.Core;
using System;
using System.Collections.Generic;

namespace EntityEngine
{
	public class Entity
	{
        public int tilex;
        public int tiley;
        public int frame = 0;
        public int frameMax = 0;
        public int nextFrameMax = -1;
        public bool xflip = false;
        public bool flash = false;
		public bool yflip = false;
        public bool collected = false;
        public bool freeze = false;
        public int invunerable = 0;
        public string s = null;
        public int collectValue = 0;
        public int ioffset;
        public float foffset;

        public float rot;

        /// <summary>
        /// Shared by all entities; used only to randomise the animation phase when an entity is
        /// built.
        /// </summary>
        private static Random r = new Random();

        

		public float xv;
		public float yv;

		public float x;
		public float y;
		public float health;
		public float dammage;

		public List<Behaviour> mind;
        public List<Renderer> eyes;

		public float w; // hitbox width
		public float h; // hitbox height

		public Entity (int w, int h)
		{
			this.w = w;
			this.h = h;
			mind = new List<Behaviour> ();
			eyes = new List<Renderer> ();
            // foffset is a random phase in [0, 2π) and frame starts at 0 to 3, so entities created
            // together do not animate in step.
            foffset = (float)(r.NextDouble() * Math.PI * 2);
            frame = r.Next(4);
		}

		public void addBehaviour(Behaviour b){
			mind.Add (b);
		}

        /// <summary>
        /// Treats x and y as the centre of each hitbox. The tests are strict, so edges that only
        /// touch count as overlapping: boxes of width 10 centred at x 0 and x 10 meet at x 5 and
        /// intersect.
        /// </summary>
        public bool instersects(Entity e)
        {
            float e_min_x = e.x - e.w / 2;
            float e_min_y = e.y - e.h / 2;
            float this_min_x = x - w / 2;
            float this_min_y = y - h / 2;
            return !(e_min_x > this_min_x + w ||
                     e_min_x+e.w < this_min_x ||
                     e_min_y > this_min_y + h ||
                     e_min_y+e.h < this_min_y);
        }

		public void addRenderer(Renderer r){
			eyes.Add (r);
		}

		/// <summary>
		/// Removals are gathered first and applied after the loop, because removing from el while
		/// enumerating it would throw. An entity queued twice is removed once; the second Remove
		/// finds nothing.
		/// </summary>
		public static void updateAll(List<Entity> el,World w, int delta){
			List<Entity> removeEntity = new List<Entity> ();
			foreach (Entity e in el) {
				e.behave(w,removeEntity,delta);
			}
			foreach (Entity e in removeEntity) {
				el.Remove(e);
			}
		}

		public void behave(World w, List<Entity>removeEntity, int delta){
			List<Behaviour> removeBehaviours = new List<Behaviour> ();
            // Invulnerability counts down by one per behave call, before the behaviours run.
            if (invunerable > 0) invunerable--;
			foreach (Behaviour beh in mind) {
				beh.Perform (this,w,removeBehaviours,removeEntity, delta);
			}
			// Behaviours queued for removal have still performed this tick; they are dropped only
			// after every behaviour has run.
			foreach (Behaviour beh in removeBehaviours) {
				mind.Remove (beh);
			}
		}

		public static void drawAll(List<Entity> el,World w){
			foreach (Entity e in el) {
				e.draw(w);
			}
		}

		/// <summary>
		/// Renderers draw in list order.
		/// </summary>
		public void draw(World w){
			foreach (Renderer r in eyes) {
				r.draw(this,w);
			}
		}
	}
}
