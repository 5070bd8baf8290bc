/*
 * Moves one entity from the keyboard and lets it attack. Each Update turns the arrow keys into a
 * force applied through the tile world. A fresh Space press starts a swing that is driven by two
 * timers: the 200 ms timer probes a unit box one unit ahead in the facing direction, plays a sound
 * and records every other colliding entity, and the 400 ms timer restores the default animation.
 * Initialize must run before Update, and Level must be set before a hit lands because its sound
 * system is used. Hit entities build up until GetWhackedEnts drains them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Kumquat
{
    public class Player : IPlayerSystem
    {
        private ITileWorld world;
        private IAnimationSystem animation;
        private int playerEnt;
        private float playerAccel;
        private float playerSpeed;
        public bool spacePressed = false;
        /// <summary>
        /// Entities hit since the last GetWhackedEnts call; an entity caught by several swings
        /// appears once per swing.
        /// </summary>
        private List<int> whackedEnts;
        public Level Level { get; set; }
        /// <summary>
        /// Unit box at the origin, moved to the probe position by Translate.
        /// </summary>
        private readonly BoundingBox2 WEAPON_BOX = new BoundingBox2(Vector2.Zero, Vector2.One);

        /// <summary>
        /// Fires the hit check once, then is set to null.
        /// </summary>
        private Timer whackTimer1;
        /// <summary>
        /// Ends the swing; while it is non-null, new swings are refused.
        /// </summary>
        private Timer whackTimer2;

        /// <summary>
        /// Shared result for the no-hits case, so no list is allocated.
        /// </summary>
        private int[] EMPTY = new int[0];

        public Player()
        {
            playerSpeed = 10;
            playerAccel = .1f;
        }

        public int GetEnt()
        {
            return playerEnt;
        }

        public void setSpeed(float playerSpeed)
        {
            this.playerSpeed = playerSpeed;
        }

        public void setAccel(float playerAccel)
        {
            this.playerAccel = playerAccel;
        }

        public void Initialize(ITileWorld world_, IAnimationSystem animation_, int playerEnt_)
        {
            this.world = world_;
            this.playerEnt = playerEnt_;
            whackedEnts = new List<int>();
            this.animation = animation_;
        }

        public void Update(GameTime game)
        {
            // A null world means Initialize has not been called.
            if (world == null)
            {
                throw new Exception("Player not initialized");
            }

            KeyboardState keyboard = Keyboard.GetState();
            Vector2 velocity = new Vector2(0, 0);

            /* Process Input */
            if (keyboard.IsKeyDown(Keys.Left))
                velocity.X -= 1;
            if (keyboard.IsKeyDown(Keys.Up))
                velocity.Y -= 1;
            if (keyboard.IsKeyDown(Keys.Right))
                velocity.X += 1;
            if (keyboard.IsKeyDown(Keys.Down))
                velocity.Y += 1;

            /* Keep constant speed for diagonal movement */
            var velocity_length = velocity.LengthSquared();
            // Example: Left and Up give (-1,-1), squared length 2, and each axis is scaled by
            // about 0.707 so the length becomes 1. Opposite keys cancel, so Left, Right and Up
            // give (0,-1), with length 1.
            if (velocity_length != 0 && velocity_length != 1)
            {
                if (velocity_length == 2)
                {
                    velocity.X *= (float)Math.Sqrt(0.5);
                    velocity.Y *= (float)Math.Sqrt(0.5);
                }
                else
                {
                    throw new Exception("Unexepected velocity length");
                }
            }
            // With the defaults 10 and .1, a single arrow key applies a force of length 1.
            velocity *= playerSpeed;

            world.ApplyForce(playerEnt, velocity * playerAccel);

            var keyState = Keyboard.GetState();
            if (keyState.IsKeyDown(Keys.Space))
            {
                // Holding Space does not repeat the swing; it must be released, and the previous
                // swing must have finished.
                if (!spacePressed && whackTimer2 == null)
                {
                    spacePressed = true;
                    whackTimer1 = new Timer(200, Timer.MILLISECONDS);
                    whackTimer2 = new Timer(400, Timer.MILLISECONDS);
                    animation.SetAnimation(playerEnt, Animation.Hitting);
                }
            }
            else
            {
                if (spacePressed)
                    spacePressed = false;
            }

            if (whackTimer1 != null)
            {
                if (whackTimer1.hasTriggered())
                {
                    Vector2 offset = new Vector2();
                    // The hit goes in the direction the animation system reports, and any other
                    // value throws.
                    switch (animation.GetDirection(playerEnt))
                    {
                        case Direction.Down:
                            offset = new Vector2(0, 1);
                            break;
                        case Direction.Left:
                            offset = new Vector2(-1, 0);
                            break;
                        case Direction.Right:
                            offset = new Vector2(1, 0);
                            break;
                        case Direction.Up:
                            offset = new Vector2(0, -1);
                            break;
                        default:
                            throw new Exception("No facing direction");
                    }

                    BoundingBox2 bb = WEAPON_BOX.Translate(world.GetPosition(playerEnt) + offset);

                    Level.SoundSystem.PlaySFX(SoundFX.PlayerWhack, .75f, bb.TopLeft);

                    foreach (int i in world.CheckCollisions(bb))
                    {
                        // The box can overlap the player itself, so its own entity is skipped.
                        if (i != playerEnt)
                        {
                            whackedEnts.Add(i);
                        }
                    }
                    whackTimer1 = null;
                }
                else
                {
                    whackTimer1.increment(game);
                }
            }
            if (whackTimer2 != null)
            {
                if (whackTimer2.hasTriggered())
                {
                    animation.SetAnimation(playerEnt, Animation.Default);
                    whackTimer2 = null;
                }
                else
                {
                    whackTimer2.increment(game);
                }
            }
        }

        public IEnumerable<int> GetWhackedEnts()
        {
            if (whackedEnts.Count == 0)
            {
                return EMPTY;
            }

            // The list is copied before clearing, so each hit reaches a caller exactly once.
            List<int> l = new List<int>(whackedEnts);
            whackedEnts.Clear();

            return l;
        }
    }
}
