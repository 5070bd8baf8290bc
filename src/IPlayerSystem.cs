/*
 * Player contract over an int entity id; Game1 uses GetEnt to build each level's camera.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Kumquat {
    public interface IPlayerSystem {
        void Update(GameTime game);
        void Initialize(ITileWorld world_, IAnimationSystem animation_, int playerEnt_);
        IEnumerable<int> GetWhackedEnts();
        int GetEnt();
    }
}
