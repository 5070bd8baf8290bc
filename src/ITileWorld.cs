/*
 * Entity positions, velocities and forces keyed by int entity id. Initialize receives a bool wall
 * grid and the owning Level, and CreateEntity registers a body with a CollisionClass and bounding
 * box. CheckCollisions reports overlaps for a box and QueryCollision reports them for an entity.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Kumquat {
    public enum CollisionClass {
        Pushable,
        Unpushable,
        Sensor,
        Wall 
    }

    public interface ITileWorld {
        Vector2 GetPosition(int entity);
        void SetPosition(int entity, Vector2 pos);
        Vector2 GetVelocity(int entity);
        void SetVelocity(int entity, Vector2 vel);
        void SetForce(int entity, Vector2 force);
        void ApplyForce(int entity, Vector2 force);
        Vector2 GetForce(int entity);
        IEnumerable<int> CheckCollisions(BoundingBox2 box);
        List<Collision> QueryCollision(int entity);

        void updatePositionOf(int entity, GameTime delta);
        void Update(GameTime time);
        void Initialize(bool[,] walls, Level level, bool debugRendering);

        void CreateEntity(int entity, Vector2 pos, Vector2 vel, CollisionClass colClass, BoundingBox2 box);
    }
}
