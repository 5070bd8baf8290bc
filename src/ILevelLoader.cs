/*
 * Loading contract that turns one LevelData bundle into a loaded level.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Kumquat {
    interface ILevelLoader {
        void LoadLevel(LevelData data);
    }
}
