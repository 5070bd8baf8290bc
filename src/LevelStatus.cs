/*
 * States a level reports through Running; Game1.Update acts only on Finish and Quit.
 */
using Kumquat;
using Kumquat.Levels;

namespace Kumquat {
    public enum LevelStatus {
        Continue, 
        Restart, 
        Finish, 
        Pause, 
        Quit
    }
}
