/*
 * Keeps per-entity sprite animation state keyed by entity id and draws it from sprite sheets.
 * AnimationSequence holds a list of sheet cells for each facing and animation kind, and AnimInfo
 * records which list and frame an entity is on. Each Update copies positions from the tile world
 * and switches between Default and Walking based on velocity. It also picks a facing from the
 * dominant velocity axis and, every 250 ms, advances every entity by one frame. Render then draws
 * each entity's current cell at its tile position, mirroring the Left cells for Right. Initialize
 * must run before any other AnimationSystem call, because it creates the entity map.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Kumquat
{
    public class AnimInfo
    {
        /// <summary>
        /// Together with dir this picks the cell list. Update swaps Default and Walking but leaves
        /// any other kind alone.
        /// </summary>
        public Animation anim;  
        /// <summary>
        /// Index into anim_seq.seq[dir][anim], with Right read from the Left list. Update wraps it
        /// by that list's length.
        /// </summary>
        public int anim_frame;
        public AnimationSequence anim_seq;
        /// <summary>
        /// In tile units; Render multiplies it by 32 to get pixels. Update overwrites it from the
        /// tile world every frame.
        /// </summary>
        public Vector2 pos;
        public Direction dir;
        /// <summary>
        /// When set, Render draws at layer depth 1.0 instead of 0.0.
        /// </summary>
        public bool bg;
        /// <summary>
        /// Lets Render draw the entity while the lights are off.
        /// </summary>
        public bool selfIlluminating;

        public AnimInfo()
        {
            anim = Animation.Default;
            anim_frame = 0;
            anim_seq = new AnimationSequence();
            pos = Vector2.Zero;
            dir = Direction.Down;
            selfIlluminating = false;
            bg = false;
        }

        public AnimInfo(Animation anim, AnimationSequence anim_seq, Direction init_dir)
        {
            this.anim = anim;
            anim_frame = 0;
            this.anim_seq = anim_seq;
            pos = Vector2.Zero;
            dir = init_dir;
            selfIlluminating = false;
            bg = false;
        }
    }

    /// <summary>
    /// One frame of an animation. cell is the cell coordinate on the sheet, scaled by cell_size to
    /// find the source. rect is the pixel offset and size within the entity's 32-pixel tile.
    /// </summary>
    public struct AnimationCell
    {
        public Cell cell;
        public Rectangle rect;

        public AnimationCell(Cell c, Rectangle r) { cell = c; rect = r; }
    }

    public class AnimationSequence
    {
        /// <summary>
        /// The outer key is the facing and the inner key the animation kind. The three-argument
        /// constructor fills Up, Down and Left with empty lists for Default, Walking and Hitting.
        /// Right has no entry: Right-facing entities use the Left lists, drawn mirrored.
        /// </summary>
        public Dictionary<Direction, Dictionary<Animation, List<AnimationCell>>> seq;
        public Texture2D sheet;
        public int cell_size;
        public bool selfIlluminating;

        public AnimationSequence() { sheet = null; cell_size = 0; seq = null; }

        public AnimationSequence(Texture2D sheet, int cell_size) : this(sheet, cell_size, false) { }

        public AnimationSequence(Texture2D sheet, int cell_size, bool selfIlluminating)
        {
            this.selfIlluminating = selfIlluminating;
            this.sheet = sheet;
            this.cell_size = cell_size;
            seq = new Dictionary<Direction, Dictionary<Animation, List<AnimationCell>>>();
            seq[Direction.Up] = new Dictionary<Animation, List<AnimationCell>>();
            seq[Direction.Up][Animation.Default] = new List<AnimationCell>();
            seq[Direction.Up][Animation.Walking] = new List<AnimationCell>();
            seq[Direction.Up][Animation.Hitting] = new List<AnimationCell>();
            seq[Direction.Down] = new Dictionary<Animation, List<AnimationCell>>();
            seq[Direction.Down][Animation.Default] = new List<AnimationCell>();
            seq[Direction.Down][Animation.Walking] = new List<AnimationCell>();
            seq[Direction.Down][Animation.Hitting] = new List<AnimationCell>();
            seq[Direction.Left] = new Dictionary<Animation, List<AnimationCell>>();
            seq[Direction.Left][Animation.Default] = new List<AnimationCell>();
            seq[Direction.Left][Animation.Walking] = new List<AnimationCell>();
            seq[Direction.Left][Animation.Hitting] = new List<AnimationCell>();
        }

        /// <summary>
        /// The default placement fills one whole 32-by-32 tile.
        /// </summary>
        public void AddSprite(Animation anim, Direction dir, Cell sprite) { AddSprite(anim, dir, sprite, new Rectangle(0,0,32,32)); }
        public void AddSprite(Animation anim, Direction dir, Cell sprite, Rectangle rect)
        {
            // Cells play in the order they were added. A direction or animation that has no list,
            // such as Right, throws KeyNotFoundException.
            seq[dir][anim].Add(new AnimationCell(sprite, rect));
        }
    }

	public class AnimationSystem : IAnimationSystem
	{
        private SpriteBatch canvas;
        private TileWorld tile_world;
        private Dictionary<int, AnimInfo> entity_map;
        private Texture2D dummy;
        private int height;
        private double time_left;
        /// <summary>
        /// When false, Render draws only self-illuminating entities.
        /// </summary>
        private bool lightsOn = true;

        public void turnOnLights()
        {
            lightsOn = true;
        }

        public void toggleLights()
        {
            lightsOn = !lightsOn;
        }

        public void turnOffLights()
        {
            lightsOn = false;
        }
        

        /// <summary>
        /// Unknown entity ids are ignored. The frame restarts at 0 so playback begins at the new
        /// list's first cell.
        /// </summary>
        public void SetAnimation(int entity, Animation anim)
        {
            AnimInfo inf;
            if (entity_map.TryGetValue(entity, out inf))
            {
                inf.anim = anim;
                inf.anim_frame = 0;
                entity_map[entity] = inf;
            }
        }

        public void SetDirection(int ent, Direction dir)
        {
            // Unlike SetAnimation, an unknown id throws KeyNotFoundException here. Update may
            // overwrite the facing on the next frame if the entity is moving.
            entity_map[ent].dir = dir;
        }


        public Direction GetDirection(int ent)
        {
            return entity_map[ent].dir;
        }

        public void Update(GameTime time)
        {
            // A single countdown shared by all entities, in milliseconds. It is reset only after
            // the loop, so every entity advances on the same tick.
            time_left -= time.ElapsedGameTime.TotalMilliseconds;

            foreach (KeyValuePair<int, AnimInfo> kvp in entity_map)
            {
                // Set animation based on velocity
                Vector2 vel = tile_world.GetVelocity(kvp.Key);
                kvp.Value.pos = tile_world.GetPosition(kvp.Key);
                // Only Default and Walking are switched here, so a Hitting animation set through
                // SetAnimation is left running by this step.
                if (vel.Length() > 0 && kvp.Value.anim == Animation.Default)
                {
                    kvp.Value.anim = Animation.Walking;
                    kvp.Value.anim_frame = 0;
                }
                else if (vel.Length() == 0 && kvp.Value.anim == Animation.Walking)
                {
                    kvp.Value.anim = Animation.Default;
                    kvp.Value.anim_frame = 0;
                }

                // Set direction based on movement
                if (Math.Abs(vel.X) > Math.Abs(vel.Y))
                {
                    if (vel.X > 0) kvp.Value.dir = Direction.Right;
                    else { kvp.Value.dir = Direction.Left; }
                }
                else if (Math.Abs(vel.Y) > Math.Abs(vel.X))
                {
                    if (vel.Y > 0) kvp.Value.dir = Direction.Down;
                    else kvp.Value.dir = Direction.Up;
                }

                // Advance frames
                if (time_left <= 0)
                {
                    // Right has no list of its own, so its frame count comes from Left, matching
                    // what Render draws.
                    if (kvp.Value.dir == Direction.Right)
                    {
                        if (kvp.Value.anim_seq.seq[Direction.Left][kvp.Value.anim].Count > 0)
                        {
                            // Example: a 4-cell list at frame 3 wraps to 0. An empty list leaves
                            // the frame untouched.
                            kvp.Value.anim_frame = (kvp.Value.anim_frame + 1) % kvp.Value.anim_seq.seq[Direction.Left][kvp.Value.anim].Count;
                        }
                    }
                    else if (kvp.Value.anim_seq.seq[kvp.Value.dir][kvp.Value.anim].Count > 0)
                    {
                        kvp.Value.anim_frame = (kvp.Value.anim_frame + 1) % kvp.Value.anim_seq.seq[kvp.Value.dir][kvp.Value.anim].Count;
                    }
                }
            }

            if (time_left <= 0)
            {
                // Reset to a full 250 rather than adding to it, so any overshoot past zero is
                // dropped and frames advance at most once per Update.
                time_left = 250;
            }
        }

        public void Render(GameTime time)
        {
            foreach (KeyValuePair<int, AnimInfo> kvp in entity_map)
            {
                Vector2 pos = kvp.Value.pos;
                AnimationSequence seq = kvp.Value.anim_seq;
                // A failed lookup or draw, for example frame 0 of an empty cell list, is caught
                // and its message written, so one entity does not stop the rest from drawing.
                try
                {
                        if (lightsOn || kvp.Value.selfIlluminating)
                        {
                            // Layer depth passed to SpriteBatch.Draw; its effect depends on the
                            // sort mode the caller gave to Begin.
                            float layer = 0.0f;
                            if (kvp.Value.bg)
                                layer = 1.0f;

                            if (kvp.Value.dir == Direction.Right)
                            {
                                // Mirrors the cell's horizontal placement inside the tile. A rect
                                // spanning x 4 to 24 lands at 32 - 24 = 8 from the tile's left
                                // edge.
                                AnimationCell cel = seq.seq[Direction.Left][kvp.Value.anim][kvp.Value.anim_frame];
                                // The destination is the tile position times 32, one tile lower
                                // because of pos.Y + 1, plus the rect offset. The source size
                                // counts whole 32-pixel tiles scaled to the sheet: a 64-pixel-wide
                                // rect with cell_size 16 reads 64 / 32 * 16 = 32 sheet pixels.
                                canvas.Draw(seq.sheet, 
                                    new Rectangle((int)(pos.X * 32) + (32 - cel.rect.Right), (int)((pos.Y + 1) * 32) + cel.rect.Top, cel.rect.Width, cel.rect.Height),
                                    new Rectangle(cel.cell.X * seq.cell_size, cel.cell.Y * seq.cell_size, cel.rect.Width / 32 * seq.cell_size, cel.rect.Height / 32 * seq.cell_size),
                                    Color.White, 0.0f, new Vector2(), SpriteEffects.FlipHorizontally, layer);
                            }
                            else
                            {
                                AnimationCell cel = seq.seq[kvp.Value.dir][kvp.Value.anim][kvp.Value.anim_frame];
                                canvas.Draw(seq.sheet, 
                                        new Rectangle((int)(pos.X * 32) + cel.rect.Left, (int)((pos.Y + 1) * 32) + cel.rect.Top, cel.rect.Width, cel.rect.Height),
                                        new Rectangle(cel.cell.X * seq.cell_size, cel.cell.Y * seq.cell_size, cel.rect.Width / 32 * seq.cell_size, cel.rect.Height / 32 * seq.cell_size),
                                        Color.White, 0.0f, new Vector2(), SpriteEffects.None, layer);
                            }
                        }
                    
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(e.Message);
                }
            }
        }

               
        public void Initialize(GraphicsDevice gd, ITileWorld tw, SpriteBatch sb)
        {
            canvas = sb;
            // The cast throws InvalidCastException for any ITileWorld that is not a TileWorld.
            tile_world = (TileWorld)tw;
            height = gd.Viewport.Height;
            dummy = Game1.contentManager.Load<Texture2D>("pixel");
            entity_map = new Dictionary<int, AnimInfo>();
            // Starts the first 250 ms frame period.
            time_left = 250;
        }

        public void CreateEntity(int entity, AnimationSequence seq)
        {
            // Starts in Default, facing Down, on the 0.0 layer.
            CreateEntity(entity, seq, Animation.Default, Direction.Down);
        }
        public void CreateEntity(int entity, AnimationSequence seq, Animation anim, Direction init_dir)
        {
            AnimInfo info = new AnimInfo(anim, seq, init_dir);
            // Copied at creation, so later changes to the sequence's flag do not reach existing
            // entities.
            info.selfIlluminating = seq.selfIlluminating;
            // Dictionary.Add throws ArgumentException if the id is already registered, so call
            // RemoveEntity first to replace an entity.
            entity_map.Add(entity, info);
        }
        public void CreateEntity(int entity, AnimationSequence seq, Animation anim, Direction init_dir, bool bg)
        {
            AnimInfo info = new AnimInfo(anim, seq, init_dir);
            info.selfIlluminating = seq.selfIlluminating;
            info.bg = bg;
            entity_map.Add(entity, info);
        }
        public void RemoveEntity(int entity)
        {
            // Removing an unknown id does nothing.
            entity_map.Remove(entity);
        }
	}
}
