/*
 * A game screen that can be updated and drawn against a World.
 */
using EntityEngine;

namespace ConsoleEngine
{
	public interface GameFrameInterface {
	
		void draw (World w, int frame, bool focus);
		void update (World w, int frame); 
		
	}
	
}
