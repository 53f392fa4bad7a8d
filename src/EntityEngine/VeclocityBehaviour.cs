/*
 * Moves an entity by its velocity each tick, scaled by the elapsed time. It can optionally slow
 * horizontal speed toward zero while lowering vertical speed, and shrink the hitbox. It removes
 * the entity once the hitbox shrinks to nothing or the entity leaves the visible area.
 */
using System.Collections.Generic;

namespace EntityEngine
{
    public class VeclocityBehaviour : Behaviour
    {
        /// <summary>
        /// When true, the entity is removed once it lies outside the view rectangle given by the
        /// world offset and the console size.
        /// </summary>
        public bool osd = true;
        float slowDown = 0.2f;
        bool decay = true;
        bool shrink = false;

        public VeclocityBehaviour(bool decay)
        {
            this.decay = decay;
        }

        public VeclocityBehaviour(bool decay, bool shrink)
        {
            this.decay = decay;
            this.shrink = shrink;
        }

        #region Behaviour Members

        public void Perform(Entity e, World wo,List<Behaviour> removeBehaviour, List<Entity> removeEntity, int delta)
        {
            // Time is measured against a 15-unit step: a delta of 30 gives p 2, so the entity
            // moves by twice its velocity and thisSlowDown is 0.4.
            float p = delta / 15f;
            float thisSlowDown = slowDown * p;
            e.x += e.xv * p;
            e.y += e.yv * p;
            if (decay)
            {
                // Horizontal speed falls toward zero by twice thisSlowDown and is clamped at zero,
                // so it never changes sign; for example, xv 0.3 with thisSlowDown 0.2 becomes 0.
                if (e.xv > 0)
                {
                    e.xv -= thisSlowDown * 2;
                    if (e.xv < 0) e.xv = 0;
                }
                else if (e.xv < 0)
                {
                    e.xv += thisSlowDown * 2;
                    if (e.xv > 0) e.xv = 0;
                }
                // yv keeps falling while it is above -18, so it can end slightly below that value:
                // -17.9 becomes -18.1 at p 1.
                if (e.yv > -18)
                {
                    e.yv -= thisSlowDown;
                }
            }

            if (shrink)
            {
                // Each dimension loses 2 per 15-unit step; at p 1 a 20-wide entity reaches 0 and
                // is queued for removal on the tenth tick.
                e.w -= thisSlowDown * 10;
                e.h -= thisSlowDown * 10;
                if(e.w <= 0 || e.h <= 0) removeEntity.Add(e);
            }

            e.rot += thisSlowDown;

            int woffsetX = wo.xoffset;
            int woffsetY = wo.yoffset;
            int wwidth = wo.console.width;
            int wheight = wo.console.height;
            // The entity is removed once x lies past the right edge, x + w lies left of the left
            // edge, or the same holds on the y axis.
            if (osd && (e.x > woffsetX + wwidth|| e.x + e.w < woffsetX || e.y > woffsetY + wheight || e.y + e.h < woffsetY))
            {
                removeEntity.Add(e);
            }
        }

        #endregion
    }
}
