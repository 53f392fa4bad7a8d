/*
 * Draws an entity's current tile through the world console, centred on the entity's position, and
 * moves the entity's animation counter on by one per draw, so each tile stays up for 15 draws.
 * While the entity is invulnerable or flashing, every second call draws nothing, which makes it
 * blink.
 */
namespace EntityEngine
{
    public class AnimatedSpriteRenderer : Renderer
    {
        
        /// <summary>
        /// Counts calls to draw on this renderer; its parity decides which calls are skipped while
        /// blinking.
        /// </summary>
        int frame = 0;
        public bool useRenderWidth = false;
        public int render_w = 0;
        public int render_h = 0;

        public AnimatedSpriteRenderer()
        {
        }

        public void draw(Entity e, World wo)
        {
            frame++;
            if ((e.invunerable>0 || e.flash) && frame % 2 == 0)
            {
                //no draw
            }
            else
            {
                float w;
                float h;
                if (useRenderWidth)
                {
                    w = render_w;
                    h = render_h;
                }
                else
                {
                    w = e.w;
                    h = e.h;
                }
                // Entity x and y are the centre, so half the size is taken off to reach the
                // top-left corner; no world scroll offset is applied here.
                int x = (int)(e.x - w / 2);
                int y = (int)(e.y - h / 2);
                wo.console.drawSpriteBig(x, y, e.tilex + e.frame / 15, e.tiley,e.xflip, e.yflip);
                e.frame++;
                // With frameMax 4 the counter runs from 0 to 59, showing tiles tilex to tilex+3,
                // and resets when it reaches 60.
                if (e.frame == e.frameMax*15) {
                    // A queued nextFrameMax becomes the new frame count once the current cycle
                    // ends.
                    if (e.nextFrameMax != -1)
                    {
                        e.frameMax = e.nextFrameMax;
                        e.nextFrameMax = -1;
                    }
                    e.frame = 0;
                }
            }
        }
    }
}
