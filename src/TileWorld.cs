/*
 * Runs a grid-based 2D collision world: wall cells become static bodies, and dynamic bodies are
 * moved by force and velocity each step, then pushed apart when they overlap. Entity ids index
 * three parallel lists (dynamicEntities, staticEntities, allEntities), padded by ResizeLists, so a
 * slot is null for the kind an entity is not. Update runs updatePositions (integrate, damp,
 * re-bucket into cells), then checkForCollisions (gather pairs under an order-independent
 * EntityPair key), then ResolveAllCollisions (separate bodies and re-check moved ones, for up to
 * five passes). Initialize must run first because it creates every collection and the cell grid.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kumquat
{
    public class TileWorld : ITileWorld
    {
        /// <summary>
        /// Indexed [x, y]; assigned at the end of Initialize, and its dimensions define which cells
        /// isValidCell accepts.
        /// </summary>
        bool[,] wallMap;

        /// <summary>
        /// One list pair per grid cell: statics are filled once when a static body is created,
        /// dynamics are cleared and rebuilt on every updatePositions.
        /// </summary>
        CellList[,] entitiesInCells;

        /// <summary>
        /// Indexed by entity id; a slot is null when that id is static or unused, and likewise for
        /// staticEntities below.
        /// </summary>
        List<DynamicBody> dynamicEntities;
        List<StaticBody> staticEntities;

        /// <summary>
        /// Per-id body plus the collisions recorded for it in the current step; padded slots hold a
        /// BodyData whose Body is null.
        /// </summary>
        List<BodyData> allEntities;
        /// <summary>
        /// Pairs still waiting to be resolved; keyed by EntityPair so (a, b) and (b, a) share one
        /// entry.
        /// </summary>
        Dictionary<EntityPair, Collision> Collisions;
        /// <summary>
        /// Ids of dynamic bodies; loops walk this set instead of dynamicEntities so the null slots
        /// are skipped.
        /// </summary>
        HashSet<int> dynamicEntitySet;

        public bool Initialized { get; private set; }

        /// <summary>
        /// Returns the cell's live list, which reflects the last updatePositions and is cleared at
        /// the start of the next one.
        /// </summary>
        public System.Collections.Generic.ICollection<int> GetDynamicEntitiesIn(Cell cell)
        {
            return entitiesInCells[cell.X, cell.Y].dynamics;
        }

        /// <summary>
        /// Works for static and dynamic ids alike, but the id must have been registered, because
        /// padded slots have a null Body.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 GetPosition(int entity)
        {
            return allEntities[entity].Body.Position;
        }

        /// <summary>
        /// No bounds check; call isValidCell first for coordinates that may lie off the map.
        /// </summary>
        public bool isWall(Cell cell)
        {
            return wallMap[cell.X, cell.Y];
        }

        public bool isWall(int x, int y)
        {
            return wallMap[x, y];
        }

        public CollisionClass cClass(int entity)
        {
            return allEntities[entity].Body.cClass;
        }

        public void SetClass(int entity, CollisionClass cc)
        {
            allEntities[entity].Body.cClass = cc;
        }

        /// <summary>
        /// Only for dynamic ids. HitBox is rebuilt from OrigBox, so OrigBox (0.15, 0.55)-(0.85,
        /// 0.85) at pos (3, 4) gives (3.15, 4.55)-(3.85, 4.85). Cell buckets and LastPosition are
        /// not touched here; the buckets catch up on the next updatePositions.
        /// </summary>
        public void SetPosition(int entity, Microsoft.Xna.Framework.Vector2 pos)
        {
            // Position does not have to be on a grid cell
            DynamicBody db = dynamicEntities[entity];
            db.HitBox = db.OrigBox.Translate(pos);
            db.Position = pos;
        }

        /// <summary>
        /// A static or padded id within range has a null dynamic slot and yields zero.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 GetVelocity(int entity)
        {
            DynamicBody body = dynamicEntities[entity];
            if (body != null) 
                return body.Velocity;
            else
                return Vector2.Zero;
        }

        public Microsoft.Xna.Framework.Vector2 GetForce(int entity)
        {
            return dynamicEntities[entity].Force;
        }

        /// <summary>
        /// Replaces the pending force, whereas ApplyForce adds to it; either way updatePositionOf
        /// adds the force to velocity once and then resets it to zero.
        /// </summary>
        public void SetForce(int entity, Microsoft.Xna.Framework.Vector2 force)
        {
            DynamicBody body = dynamicEntities[entity];
            body.Force = force;
        }

        public void ApplyForce(int entity, Microsoft.Xna.Framework.Vector2 force)
        {
            DynamicBody body = dynamicEntities[entity];
            body.Force += force;
        }

        public void SetVelocity(int entity, Microsoft.Xna.Framework.Vector2 velocity)
        {
            DynamicBody body = dynamicEntities[entity];
            // Store off the velocity of this entity for use in the next time step
            // when calculating collisions
            body.LastVelocity = body.Velocity;
            body.Velocity = velocity;
        }

        static readonly List<Collision> EMPTY = new List<Collision>();

        /// <summary>
        /// Returns the entity's live list, filled during ResolveAllCollisions and cleared by the
        /// next checkForCollisions; a pair that survives several resolve passes is listed once per
        /// pass.
        /// </summary>
        public List<Collision> QueryCollision(int entity)
        {
            var l = allEntities[entity].Collisions;
            if (l != null)
                return l;
            else
                return EMPTY;
        }

        /// <summary>
        /// The order matters: collisions are tested against the freshly moved positions, and
        /// resolution relies on the LastPosition and LastVelocity that updatePositionOf stores.
        /// </summary>
        public void Update(GameTime delta)
        {
            updatePositions(delta);

            checkForCollisions(delta);

            ResolveAllCollisions(delta);
        }

        /// <summary>
        /// Chooses a side by comparing the old box with the current hit box. When moving right from
        /// fully left of other, the body is placed so its right edge sits 0.01 short of other's
        /// left edge: other left 5 and OrigBox right 0.85 give newX = 4.14, so the right edge lands
        /// at 4.99. Moving left mirrors this. With no horizontal approach it returns false and
        /// leaves the body alone; otherwise X velocity is zeroed.
        /// </summary>
        private bool ResolveX(DynamicBody toMove, BoundingBox2 other, BoundingBox2 old)
        {
            float newX;
            if (old.TopLeft.X < toMove.HitBox.TopLeft.X &&
                old.BottomRight.X <= other.TopLeft.X)
            {
                newX = other.TopLeft.X - toMove.OrigBox.BottomRight.X - .01f;
            }
            else
            if (old.TopLeft.X > toMove.HitBox.TopLeft.X &&
                old.TopLeft.X >= other.BottomRight.X)
            {
                newX = other.BottomRight.X - toMove.OrigBox.TopLeft.X + .01f;
            }
            else
            {
                return false;
            }
            SetPosition(toMove.Entity, new Vector2(newX, toMove.Position.Y));
            toMove.Velocity = new Vector2(0, toMove.Velocity.Y);
            return true;
        }

        /// <summary>
        /// Vertical twin of ResolveX: other top 3 and OrigBox bottom 0.85 give newY = 2.14, so the
        /// bottom edge lands at 2.99, and Y velocity is zeroed.
        /// </summary>
        private bool ResolveY(DynamicBody toMove, BoundingBox2 other, BoundingBox2 old)
        {
            float newY;
            if (old.TopLeft.Y < toMove.HitBox.TopLeft.Y &&
                old.BottomRight.Y <= other.TopLeft.Y)
            {
                newY = other.TopLeft.Y - toMove.OrigBox.BottomRight.Y - .01f;
            }
            else
            if (old.TopLeft.Y > toMove.HitBox.TopLeft.Y &&
                old.TopLeft.Y >= other.BottomRight.Y)
            {
                newY = other.BottomRight.Y - toMove.OrigBox.TopLeft.Y + .01f;
            }
            else
            {
                return false;
            }
            SetPosition(toMove.Entity, new Vector2(toMove.Position.X, newY));
            toMove.Velocity = new Vector2(toMove.Velocity.X, 0);
            return true;
        }

        /// <summary>
        /// Uses the body's box at its LastPosition as the starting box.
        /// </summary>
        private bool Resolve(DynamicBody toMove, BoundingBox2 other)
        {
            // Assumes the last position is okay, and no movement occurred that
            // caused a collision

            return ResolveSpecial(toMove, other, toMove.OrigBox.Translate(toMove.LastPosition));
        }

        /// <summary>
        /// Infers the approach axis from where the old box already overlapped other. An overlap on
        /// the Y range means the contact came sideways, so X is corrected; an overlap on the X
        /// range means it came vertically, so Y is corrected. If both overlap, only X is tried. If
        /// neither overlaps (a diagonal approach), nothing is corrected and it returns false.
        /// </summary>
        private bool ResolveSpecial(DynamicBody toMove, BoundingBox2 other, BoundingBox2 old)
        {
            // Test for overlapping x-coordinates
            var overlapsInX = 
                old.TopLeft.X < other.BottomRight.X &&
                old.BottomRight.X > other.TopLeft.X;

            // Test for overlapping y-coordinates
            var overlapsInY =
                old.TopLeft.Y < other.BottomRight.Y &&
                old.BottomRight.Y > other.TopLeft.Y;

            if (overlapsInY)
            {
                return ResolveX(toMove, other, old);
            }
            
            if (overlapsInX)
            {
                return ResolveY(toMove, other, old);
            }
            
            return false;
        }

        /// <summary>
        /// Returns the moved body so ResolveCollision can re-check it, or null when no correction
        /// was made.
        /// </summary>
        private DynamicBody ResolveStatic(StaticBody sb, DynamicBody db)
        {
            if (!Resolve(db, sb.HitBox))
                return null;
            else
                return db;
        }

        /// <summary>
        /// Moves the Pushable body out of the Unpushable one. The old box is rebuilt as the pushee's
        /// last position plus the pusher's last displacement, so the pushee is resolved as if it
        /// had travelled with the pusher.
        /// </summary>
        private DynamicBody ResolvePush(DynamicBody pushee, DynamicBody pusher, GameTime time)
        {
            // Example: elapsed 0.016 s, pusher LastVelocity (2, 0) and pushee LastPosition (4, 1)
            // place the old box at OrigBox shifted by (4.032, 1), as if the pushee had already
            // moved with the pusher.
            BoundingBox2 oldBB;
            // Special case where the pushed body was moved by another object
            if (pushee.WasPushed)
            {
                // Reached when an earlier pair in this step already pushed this body; a moving
                // pusher is then backed out of the pushee's current box rather than moving the
                // pushee again.
                Vector2 pushVel = pusher.LastVelocity;
                // This should not have have been pushed into the wall.
                // Instead move the wall!
                if (pushVel.LengthSquared() > 0)
                {
                    if (!Resolve(pusher, pushee.HitBox))
                        return null;
                    else
                        return pusher;
                }
            }

            // Find the old position of the pushed body and pass it along for resolution
            oldBB = pushee.OrigBox.Translate((float)time.ElapsedGameTime.TotalSeconds * pusher.LastVelocity + pushee.LastPosition);
            // Set before resolving, so any later pair in the same step that involves this pushee
            // takes the branch above; updatePositions resets it each step.
            pushee.WasPushed = true;
            
            if (!ResolveSpecial(pushee, pusher.HitBox, oldBB))
                return null;
            else
                return pushee;
        }

        private DynamicBody ResolveDynamic(DynamicBody d1, DynamicBody d2, GameTime time)
        {
            // Only Pushable against Unpushable is resolved. Two Pushable or two Unpushable bodies
            // overlap without being separated.
            if (d1.cClass == CollisionClass.Pushable && d2.cClass == CollisionClass.Unpushable)
                return ResolvePush(d1, d2, time);
            else
            if (d2.cClass == CollisionClass.Pushable && d1.cClass == CollisionClass.Unpushable)
                return ResolvePush(d2, d1, time);

            // Any other class pairing falls through to null, so neither body moves and nothing is
            // re-checked.
            return null;
        }

        private void ResolveCollision(Collision c, GameTime time)
        {
            // CheckCollisions only pairs a dynamic id with larger dynamic ids or with statics, so
            // an equal pair is treated as a broken invariant.
            if (c.Col1.Entity == c.Col2.Entity)
            {
                throw new Exception("WTF");
            }

            Body b1 = allEntities[c.Col1.Entity].Body;
            Body b2 = allEntities[c.Col2.Entity].Body;

            // Sensor overlaps are left unseparated, but ResolveAllCollisions still records the
            // pair in both entities' lists, which is how overlap-only triggers are detected.
            if (b1.cClass == CollisionClass.Sensor || b2.cClass == CollisionClass.Sensor)
            {
                return;
            }

            // An earlier resolution in this pass may already have separated the two, so the
            // overlap is tested again before anything moves.
            if (!b1.HitBox.intersects(b2.HitBox))
            {
                return;
            }

            // For a registered id exactly one of its dynamic or static slots is set; static-static
            // pairs never occur because gathering starts from dynamic bodies.
            DynamicBody d1 = dynamicEntities[c.Col1.Entity];
            DynamicBody d2 = dynamicEntities[c.Col2.Entity];
            StaticBody s1 = staticEntities[c.Col1.Entity];
            StaticBody s2 = staticEntities[c.Col2.Entity];

            DynamicBody changed = null;

            if (s1 != null && d2 != null)
                changed = ResolveStatic(s1, d2);
            else if (s2 != null && d1 != null)
                changed = ResolveStatic(s2, d1);
            else if (d1 != null && d2 != null)
                changed = ResolveDynamic(d1, d2, time);
            
            // Re-checking queues fresh pairs for the moved body into Collisions for the next pass,
            // testing only dynamic bodies with larger ids and statics in its cells.
            if (changed != null)
                CheckCollisions(changed);

            return;
        }

        /// <summary>
        /// Each pass snapshots the pending pairs, clears the dictionary so re-checks can refill it,
        /// then resolves and records every snapshot pair. The loop ends after a pass whose snapshot
        /// was empty, or after five passes. For example, if pass one causes no new pairs, pass two
        /// sees an empty snapshot and stops. Overlaps still pending after five passes remain
        /// unresolved.
        /// </summary>
        private void ResolveAllCollisions(GameTime time)
        {
            int numTries = 0;
            // Attempt to resolve all the current collisions
            Dictionary<EntityPair, Collision> oldDict;
            do
            {
                oldDict = new Dictionary<EntityPair, Collision>(Collisions);
                Collisions.Clear();
                
                foreach (var kvp in oldDict)
                {
                    ResolveCollision(kvp.Value, time);

                    allEntities[kvp.Key.e1].Collisions.Add(kvp.Value);
                    allEntities[kvp.Key.e2].Collisions.Add(kvp.Value);
                }

                numTries++;
            } while (oldDict.Count > 0 && numTries < 5);
        }

        /// <summary>
        /// Resets every per-entity list and the pending dictionary, so collisions from the previous
        /// step never carry over.
        /// </summary>
        private void checkForCollisions(GameTime delta)
        {
            // Clear all the body's collision entries
            for (int i = 0; i < allEntities.Count; i++)
            {
                allEntities[i].Collisions.Clear();
            }
            Collisions.Clear();

            foreach (var i in dynamicEntitySet)
            {
                CheckCollisions(dynamicEntities[i]);
            }
        }

        /// <summary>
        /// The first pair stored for a key wins, which keeps its Col1/Col2 order.
        /// </summary>
        private void addCollision(int e1, int e2, Collision c)
        {
            EntityPair ep = new EntityPair(e1, e2);

            if (!Collisions.ContainsKey(ep))
                Collisions.Add(ep, c);
        }

        /// <summary>
        /// Tests every dynamic body directly, but only statics bucketed in the cells the box
        /// covers. The result mixes dynamic and static ids, and a static spanning several covered
        /// cells is added once per cell.
        /// </summary>
        public IEnumerable<int> CheckCollisions(BoundingBox2 box)
        {
            List<int> ret = new List<int>();

            foreach (var i in dynamicEntitySet)
            {
                BoundingBox2 bb = dynamicEntities[i].HitBox;
                if (box.intersects(bb))
                {
                    ret.Add(i);
                }
            }

            var cells = getCellsOccupiedBy(box);
            foreach (Cell c in cells)
            {
                foreach (var i in entitiesInCells[c.X, c.Y].statics)
                {
                    BoundingBox2 bb = staticEntities[i].HitBox;
                    if (box.intersects(bb))
                    {
                        ret.Add(i);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// A static that spans several of the body's cells is tested more than once, but
        /// addCollision drops the repeats.
        /// </summary>
        private void CheckCollisions(DynamicBody body)
        {
            var cells = getCellsOccupiedBy(body.HitBox);

            int bodyEnt = body.Entity;
            foreach (var i in dynamicEntitySet)
            {
                // Only collide two entities once
                // Won't collide an object with itself
                if (i > bodyEnt)
                {
                    CheckCollision(body, dynamicEntities[i]);
                }
            }
            foreach (Cell c in cells)
            {
                List<int> staticEnts = entitiesInCells[c.X, c.Y].statics;

                foreach (int statici in staticEnts)
                {
                    CheckCollision(body, staticEntities[statici]);
                }
            }
        }

        /// <summary>
        /// The constructor orders the ids, so (7, 3) and (3, 7) both give e1 = 3 and e2 = 7,
        /// leaving one key per unordered pair.
        /// </summary>
        private struct EntityPair : IEqualityComparer<EntityPair>
        {
            public int e1;
            public int e2;

            public EntityPair(int i1, int i2)
            {
                if (i1 < i2)
                {
                    e1 = i1;
                    e2 = i2;
                }
                else
                {
                    e2 = i1;
                    e1 = i2;
                }
            }

            public bool Equals(EntityPair x, EntityPair y)
            {
                return x.e1 == y.e1 && x.e2 == y.e2;
            }

            public int GetHashCode(EntityPair obj)
            {
                return e1 + (e2 << 16);
            }
        }

        /// <summary>
        /// Col1 is always the first argument, which is the dynamic body in every call shown.
        /// </summary>
        private bool CheckCollision(Body e1, Body e2)
        {
            bool collFound = e1.HitBox.intersects(e2.HitBox);
            if (collFound)
            {
                Collision c = new Collision();
                c.Col1 = new CollisionData() { Entity = e1.Entity};
                c.Col2 = new CollisionData() { Entity = e2.Entity };

                addCollision(e1.Entity, e2.Entity, c);
            }
            return collFound;
        }

        /// <summary>
        /// Example: velocity (0, 0) plus force (1, 0) gives (1, 0), which is stored as
        /// LastVelocity; a 0.5 s step then moves the body by (0.5, 0) before velocity is damped to
        /// (0.8, 0). Force is added without scaling by time. The body is appended to every covered
        /// cell's dynamics list, so the caller must clear those lists first, as updatePositions
        /// does.
        /// </summary>
        public void updatePositionOf(int i, GameTime delta)
        {
                DynamicBody toMove = dynamicEntities[i];

                // Move the lastPosition equal to the current position
                toMove.LastPosition = toMove.Position;

                // Update the velocity by the force amount
                toMove.Velocity += toMove.Force;

                // Store off the velocity of this entity for use in the next time step
                // when calculating collisions
                toMove.LastVelocity = toMove.Velocity;

                // Compute the positional offset, and set the actual position to
                // be this amount
                var offset = toMove.Velocity * (float)(delta.ElapsedGameTime.TotalSeconds);

                // Velocity damping
                toMove.Velocity *= 0.8f;

                // Velocity clipping
                if (toMove.Velocity.Length() < .01f)
                {
                    // Once the speed drops below 0.01 after damping, the body is stopped outright.
                    toMove.Velocity = Vector2.Zero;
                }

                // Move the body if the offset is non-zero.
                if (offset != Vector2.Zero)
                {
                    SetPosition(i, toMove.Position + offset);
                }

                // Clear the forces that were applied to this entity
                toMove.Force = Vector2.Zero;

                // Register the entity in the cells its hit box occupies
                var cellOccupied = getCellsOccupiedBy(toMove.HitBox);
                foreach (Cell c in cellOccupied)
                {
                    entitiesInCells[c.X, c.Y].dynamics.Add(toMove.Entity);
                }
        }

        /// <summary>
        /// Cell dynamics are cleared before any body moves, so each body is bucketed exactly once
        /// per step, at its new position.
        /// </summary>
        private void updatePositions(GameTime delta)
        {
            // Clear the dynamic entities of every cell
            foreach (var cell in entitiesInCells)
            {
                cell.dynamics.Clear();
            }
            
            foreach (var i in dynamicEntitySet)
            {
                DynamicBody db = dynamicEntities[i];
                // WasPushed is reset per body at the start of each step, so the special case in
                // ResolvePush only applies within one step.
                db.WasPushed = false;
                updatePositionOf(i, delta);
            }
        }

        /// <summary>
        /// Per-cell id lists; both lists are always created, so lookups never see null.
        /// </summary>
        private class CellList
        {
            public CellList()
            {
                statics = new List<int>();
                dynamics = new List<int>();
            }
            public List<int> statics;
            public List<int> dynamics;
        }

        /// <summary>
        /// A struct stored in a List, so its fields cannot be reassigned through allEntities[id];
        /// changes go through the referenced Body or Collisions list, or by storing a new BodyData.
        /// </summary>
        private struct BodyData
        {
            public BodyData(Body b)
            {
                Body = b;
                Collisions = new List<Collision>();
            }
            public Body Body;
            public List<Collision> Collisions;
        }

        /// <summary>
        /// Floors each edge and includes both ends. The box (3.15, 4.55)-(3.85, 4.85) covers only
        /// cell (3, 4), while a wall box (2, 2)-(3, 3) covers four cells, x 2..3 by y 2..3, because
        /// an edge on an integer counts the next cell. Cells off the map are dropped.
        /// </summary>
        private List<Cell> getCellsOccupiedBy(BoundingBox2 box)
        {
            var cells = new List<Cell>();

            int left = (int)(System.Math.Floor(box.TopLeft.X));
            int right = (int)(System.Math.Floor(box.BottomRight.X));
            int top = (int)(System.Math.Floor(box.TopLeft.Y));
            int bot = (int)(System.Math.Floor(box.BottomRight.Y));
            for (int i = left; i <= right; i++)
            {
                for (int j = top; j <= bot; j++)
                {
                    if (isValidCell(i, j))
                        cells.Add(new Cell(i, j));
                }
            }
            return cells;
        }

        public bool isValidCell(int x, int y)
        {
            // Depends on wallMap, which is set only at the end of Initialize.
            return (x >= 0 && y >= 0 && x < wallMap.GetLength(0) && y < wallMap.GetLength(1));
        }

        private Vector2 getPos(Cell cell)
        {
            return new Vector2(cell.X, cell.Y);
        }

        /// <summary>
        /// Replaces all previous state. Each true wall cell gets a fresh id from level, a 1x1 box
        /// at its cell and the Wall class, and is bucketed only in its own cell. Animation entities
        /// for walls are created only when debugRendering is set, all sharing one sequence.
        /// </summary>
        public void Initialize(bool[,] walls, Level level, bool debugRendering)
        {
            dynamicEntities = new List<DynamicBody>();
            staticEntities  = new List<StaticBody>();
            allEntities     = new List<BodyData>();
            Collisions      = new Dictionary<EntityPair, Collision>();
            dynamicEntitySet = new HashSet<int>();

            entitiesInCells = new CellList[walls.GetLength(0), walls.GetLength(1)];

            var texture = Game1.contentManager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("concrete");
            AnimationSequence seq = null;
            if (debugRendering)
            {
                seq = new AnimationSequence(texture, 320, false);
                seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 0));
                seq.AddSprite(Animation.Default, Direction.Left, new Cell(0, 0));
                seq.AddSprite(Animation.Default, Direction.Up, new Cell(0, 0));
            }

            for (int x = 0; x < walls.GetLength(0); x++)
            {
                for (int y = 0; y < walls.GetLength(1); y++)
                {
                    Cell cell = new Cell(x, y);
                    entitiesInCells[x, y] = new CellList();
                    if (walls[x, y])
                    {
                        int id = level.NewEntity();
                        Vector2 pos = getPos(cell);

                        StaticBody isb = new StaticBody(id,
                                new BoundingBox2(pos, Vector2.One + pos),
                                pos,
                                CollisionClass.Wall);

                        // The lists must be padded before indexing by id, because ids from
                        // level.NewEntity can exceed the current list length.
                        ResizeLists(id);

                        staticEntities[id] = isb;
                        allEntities[id] = new BodyData(isb);

                        entitiesInCells[x, y].statics.Add(id);

                        if (debugRendering)
                            level.AnimationSystem.CreateEntity(id, seq, Animation.Default, Direction.Up);
                    }
                }
            }
            wallMap = walls;

            Initialized = true;
        }

        /// <summary>
        /// The box is translated here, because StaticBody keeps the box it receives. The body is
        /// bucketed in every cell it covers, so the grid must already exist.
        /// </summary>
        public void CreateStaticEntity(int entity,
        Vector2 pos,
        CollisionClass colClass,
        BoundingBox2 box)
        {
            StaticBody b = new StaticBody(entity, box.Translate(pos), pos, colClass);
            ResizeLists(entity);
            staticEntities[entity] = b;
            allEntities[entity] = new BodyData(b);
            var cells = getCellsOccupiedBy(b.HitBox);
            foreach (Cell cell in cells)
            {
                entitiesInCells[cell.X, cell.Y].statics.Add(entity);
            }
        }

        /// <summary>
        /// The body only gets cell buckets on the next updatePositions; until then it is found by
        /// set iteration, not by cell.
        /// </summary>
        public void CreateEntity(int entity,
                                 Vector2 pos,
                                 Vector2 velocity,
                                 CollisionClass colClass,
                                 BoundingBox2 box)
        {
            DynamicBody db = new DynamicBody(entity, box, pos, velocity, colClass);
            ResizeLists(entity);
            dynamicEntities[entity] = db;
            allEntities[entity] = new BodyData(db);

            dynamicEntitySet.Add(entity);
        }

        /// <summary>
        /// Pads all three lists up to index entity, so an id can be used directly as an index. With
        /// counts of 3, entity 5 adds slots 3, 4 and 5.
        /// </summary>
        private void ResizeLists(int entity)
        {
            while (dynamicEntities.Count <= entity)
            {
                dynamicEntities.Add(null);
            }
            while (staticEntities.Count <= entity)
            {
                staticEntities.Add(null);
            }
            while (allEntities.Count <= entity)
            {
                allEntities.Add(new BodyData(null));
            }
        }
    }
}
