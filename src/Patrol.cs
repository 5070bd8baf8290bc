/*
 * Steers one entity around a cyclic list of checkpoints by setting its velocity in the tile world
 * on each Update.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Kumquat
{
    public class Patrol
    {
        public Patrol(int ent, List<Vector2> checkpoints) : this(ent, checkpoints, 0, 2f) {}
        public Patrol(int ent, List<Vector2> checkpoints, int nextCheckpoint, float speed)
        {
            Ent = ent;
            Checkpoints = checkpoints;
            NextCheckpoint = nextCheckpoint;
            Speed = speed;
        }

        public int Ent { get; set; }
        public int NextCheckpoint { get; set; }
        public float Speed { get; set; }
        public List<Vector2> Checkpoints { get; set; }

        /// <summary>
        /// Checkpoints must be non-empty. Standing exactly on a checkpoint gives no velocity for
        /// that frame.
        /// </summary>
        public void Update(GameTime time, TileWorld world)
        {
            Vector2 curPos = world.GetPosition(Ent);
            Vector2 dest = Checkpoints[NextCheckpoint];
            // Normalized so the entity moves at Speed whatever the distance. A zero vector is
            // skipped, since normalizing it gives NaN.
            Vector2 dir = dest - curPos;
            if (dir != Vector2.Zero)
                dir.Normalize();
            world.SetVelocity(Ent, dir * Speed);

            // if close, move to next checkpoint
            if ((curPos - dest).LengthSquared() < 0.01)
                NextCheckpoint = (NextCheckpoint + 1) % Checkpoints.Count;

        }
    }
}
