/*
 * Per-entity animation keyed by int entity id. Initialize receives the graphics device, tile world
 * and sprite batch, CreateEntity sets a starting sequence, animation and facing, Update and Render
 * run each frame, and lights can be switched.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Kumquat {
    public enum Direction {
        Up, Down, Left, Right
    }

    public enum Animation {
        Default,
        Walking, 
        Hitting
    }
  
    public interface IAnimationSystem {
        void SetAnimation(int entity, Animation anim);
        void Update(GameTime time);
        void Render(GameTime time);

        void Initialize(GraphicsDevice gd, ITileWorld tw, SpriteBatch sb);

        void CreateEntity(int entity, AnimationSequence seq, Animation anim, Direction init_dir);

        void RemoveEntity(int entity);
        void turnOffLights();
        void turnOnLights();
        void toggleLights();

        Direction GetDirection(int ent);
    }
}
