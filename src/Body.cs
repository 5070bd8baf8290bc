/*
 * Plain data types for the tile collision world. Every body keeps a world-space HitBox, a
 * Position, a collision class and the entity id it belongs to. DynamicBody adds motion state and
 * OrigBox, a box relative to Position from which HitBox is rebuilt. StaticBody stores its box as
 * given. Collision pairs two entity ids.
 */
using Microsoft.Xna.Framework;

namespace Kumquat
{
    public struct CollisionData
    {
        public int Entity { get; set; }
    }

    public struct Collision
    {
        public CollisionData Col1 { get; set; }
        public CollisionData Col2 { get; set; }
    }

    class Body
    {
        public BoundingBox2 HitBox { get; set; }
        public Vector2 Position { get; set; }
        public CollisionClass cClass { get; set; }
        public int Entity { get; protected set; }
    }

    class DynamicBody : Body
    {
        public Vector2 Velocity { get; set; }
        public Vector2 LastVelocity { get; set; }
        public Vector2 LastPosition { get; set; }
        public Vector2 Force { get; set; }
        
        /// <summary>
        /// Box relative to Position; the constructor sets HitBox to this box shifted by pos, and
        /// TileWorld.SetPosition redoes that on every move.
        /// </summary>
        public BoundingBox2 OrigBox { get; set; }

        public bool WasPushed { get; set; }

        public DynamicBody(int entity, BoundingBox2 hb, Vector2 pos, Vector2 vel, CollisionClass cc)
        {
            HitBox = hb.Translate(pos);
            Position = pos;
            LastPosition = pos;
            Velocity = vel;
            LastVelocity = vel;
            Force = Vector2.Zero;
            cClass = cc;
            OrigBox = hb;
            Entity = entity;
            WasPushed = false;
        }
    }

    class StaticBody : Body
    {
        public StaticBody(int entity,BoundingBox2 hb, Vector2 pos, CollisionClass cc)
        {
            // Unlike DynamicBody, hb is stored without translation, so callers must pass a box
            // already placed in world coordinates.
            HitBox = hb;
            Position = pos;
            cClass = cc;
            Entity = entity;
        }
    }
}
