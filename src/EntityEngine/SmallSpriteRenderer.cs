/*
 * Draws an entity's tile at its screen position, with the world scroll taken off, and moves the
 * animation on one step per draw; each tile lasts 10 draws.
 */
namespace EntityEngine
{
    public class SmallSpriteRenderer : Renderer
    {
        int count=0;

        public SmallSpriteRenderer()
        {
        }

        public void draw(Entity e, World w)
        {
            // count only advances while flashing: calls with count 1 and 2 draw, 3 to 5 skip, and
            // 5 resets it, giving two draws in every five.
            if(e.flash && (++count) > 2)
            {
                if (count == 5) count = 0;
            }
            else
            {
                int r = (int)(e.x - e.w / 2 - w.xoffset);
                int t = (int)(e.y - e.h / 2 - w.yoffset);
                e.frame++;
                // With frameMax 3, frame 30 gives tile step 3, which is past the last step 2, so
                // the counter restarts at 0.
                if (e.frame / 10 > e.frameMax - 1) e.frame = 0;
                w.console.drawSprite(r, t, e.tilex + e.frame/10, e.tiley, e.xflip, e.yflip);
            }
        }
    }
}
