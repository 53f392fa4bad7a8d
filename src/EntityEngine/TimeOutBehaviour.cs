/*
 * Removes its entity once the given time, reduced by each tick's delta, reaches zero or less.
 */
using System.Collections.Generic;

namespace EntityEngine
{
    public class TimeOutBehaviour : Behaviour
    {
        int time;

        public TimeOutBehaviour(int time)
        {
            this.time = time;
        }

        #region Behaviour Members

        public void Perform(Entity e, World w, List<Behaviour> removeBehaviour, List<Entity> removeEntity, int delta)
        {
            time -= delta;
            if (time <= 0)
            {
                // The removal takes effect when updateAll finishes the current tick.
                removeEntity.Add(e);
            }
        }

        #endregion
    }
}
