/*
 * Runs a level in which touching or striking a card entity sends the player back to the last
 * checkpoint reached, while patrol robots and looping mumble sounds are placed from the level map.
 * ObjectAdded turns each map colour into entities and records cards and checkpoints in the objects
 * table, keyed by entity id. Update then checks the player's collisions and whacks against that
 * table. The hasCollided flag is shared by both passes, so one continuous contact with cards
 * causes a single respawn. Patrols built in ObjectAdded are reset to their first waypoint on the
 * first Update.
 */
using Kumquat;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.Collections.Generic;

namespace Kumquat.Levels {
    public class CardLevel : Level {
        private static readonly Color COL_CARD = Color.Blue;
        /// <summary>
        /// The position of a colour in this array is the checkpoint's order number, stored in
        /// ObjData.data; a map pixel matching entry i becomes checkpoint i.
        /// </summary>
        private static readonly Color[] COL_CHECKPOINT = new Color[] {
            new Color(0, 255, 0),
            new Color(255, 0, 255),
            new Color(0, 255, 255),
            new Color(255, 255, 0),
            new Color(225, 128, 0),
            new Color(0, 128, 225),
            new Color(0, 128, 0),
            new Color(128, 0, 0),
            new Color(128, 0, 255),
        };
        /// <summary>
        /// Each colour is one patrol: the first map cell of that colour places the robot, and a
        /// later cell of the same colour sets its second waypoint.
        /// </summary>
        private static readonly Color[] COL_PATROL = new Color[] {
            new Color(128, 0, 128),
            new Color(0, 128, 128),
            new Color(255, 128, 128),
            new Color(128, 255, 128),
            new Color(128, 128, 255),
            new Color(255, 255, 128),
            new Color(255, 128, 255),
        };
        private static readonly BoundingBox2 bbox = new BoundingBox2(Vector2.Zero, Vector2.One);
        /// <summary>
        /// Cards use this box, inset 0.2 from each side and 0.1 from top and bottom, so they
        /// collide over less than a full tile; checkpoints use the full bbox.
        /// </summary>
        private static readonly BoundingBox2 bbox2 = new BoundingBox2(new Vector2(.2f, .1f), new Vector2(.8f, .9f));

        private enum ObjType {
            Card, Checkpoint
        }

        /// <summary>
        /// Tag stored per entity: for checkpoints, data is the index into COL_CHECKPOINT; cards
        /// store 0.
        /// </summary>
        private struct ObjData {
            public ObjType type;
            public int data;
            public ObjData(ObjType t, int d) {
                this.type = t; this.data = d;
            }
        }

        private Random rand = new Random();
        private SoundEffect[] mumble = new SoundEffect[2];

        private AnimationSequence cardseq1;
        private AnimationSequence cardseq2;

        /// <summary>
        /// One slot per patrol colour; a null slot means that colour's first cell has not been seen
        /// yet.
        /// </summary>
        private Patrol[] patrols = new Patrol[COL_PATROL.Length];

        /// <summary>
        /// Maps entity ids to card or checkpoint data; the collision and whack checks in Update
        /// ignore entities that are not in it.
        /// </summary>
        IDictionary<int, ObjData> objects = new Dictionary<int, ObjData>();
        SoundEffect angry;

        /// <summary>
        /// Respawn point for card hits; until a checkpoint is touched it keeps its default of (0,
        /// 0).
        /// </summary>
        Vector2 lastCheckpoint;
        /// <summary>
        /// One more than the highest checkpoint index reached so far, starting at 0.
        /// </summary>
        int checkpointNum;

        public override void Initialize() {
            checkpointNum = 0;
            cardseq1 = Utils.make_a_card1();
            cardseq2 = Utils.make_a_card2();
            mumble[0] = Game1.contentManager.Load<SoundEffect>("SFX/cards3");
            mumble[1] = Game1.contentManager.Load<SoundEffect>("SFX/cards4");
            angry = Game1.contentManager.Load<SoundEffect>("SFX/angercards1");
        }
        bool hasDoneInit2 = false;
        /// <summary>
        /// True while the player is still touching a card after a respawn, so repeated contacts in
        /// later frames neither replay the sound nor restart the dialog; it is cleared on the first
        /// frame with no card contact.
        /// </summary>
        bool hasCollided = false;
        public override void Update(GameTime time) {
            base.Update(time);

            int player = PlayerSystem.GetEnt();
            // Runs once, on the first Update: each registered patrol is stopped and placed on its
            // first waypoint.
            if (!hasDoneInit2) {
                hasDoneInit2 = true;
                foreach (Patrol p in Utils.getPatrols()) {
                    TileWorld.SetVelocity(p.Ent, new Vector2(0,0));
                    TileWorld.SetPosition(p.Ent, p.Checkpoints[0]);
                }
            }

            bool anyCardCollisions = false;
            {
                ObjData obj;
                foreach (Collision col in TileWorld.QueryCollision(player)) {
                    // A collision pair may list the player on either side, so take whichever
                    // entity is not the player.
                    int ent = col.Col1.Entity == player ? col.Col2.Entity : col.Col1.Entity;
                    if (objects.ContainsKey(ent)) {
                        obj = objects[ent];
                        switch (obj.type) {
                            case ObjType.Card:
                            anyCardCollisions = true;
                            // This still counts as card contact, which keeps hasCollided set, but
                            // the rest is skipped for this card.
                            if (hasCollided) {
                                continue;
                            }
                            // The sound is placed at the player's position before the move, so it
                            // plays where the card was hit.
                            SoundSystem.PlaySFX(angry, 1f, TileWorld.GetPosition(player));
                            TileWorld.SetPosition(player, lastCheckpoint);
                            Utils.StartDialogText("CARDS", "robot_avatar", 700.0f);
                            hasCollided = true;
                            break;
                            case ObjType.Checkpoint:
                            // With checkpointNum 2, checkpoints 2 and higher count but 0 and 1 do
                            // not, so going back never moves the respawn point backwards. An
                            // accepted touch sets the count one past the checkpoint's index.
                            if (checkpointNum <= obj.data) {
                                checkpointNum = obj.data + 1;
                                lastCheckpoint = TileWorld.GetPosition(ent);
                            }
                            break;
                        }
                    }
                }
                // Striking a card with the player's attack is handled like walking into it, but
                // without the sound and without the 700 duration argument.
                foreach(int ent in PlayerSystem.GetWhackedEnts()){
                    if (objects.ContainsKey(ent)) {
                        obj = objects[ent];
                        switch(obj.type){
                            case ObjType.Card:
                            anyCardCollisions = true;
                            if(!hasCollided){
                            TileWorld.SetPosition(player, lastCheckpoint);
                            Utils.StartDialogText("CARDS", "robot_avatar");
                            hasCollided = true;
                            }
                            break;
                        }
                    }
                }
                // Only a frame with no card contact in either pass rearms the respawn.
                if(!anyCardCollisions){
                    hasCollided = false;
                }
            }
        }

        public override void Render(GameTime time) {
            base.Render(time);
        }

        public override void ObjectAdded(Cell cell, Color color) {
            // Shared objects are added for every colour before the level-specific checks below.
            Utils.AddCommonObject(cell, color);
            if (color == COL_CARD) {
                int ent = NewEntity();
                TileWorld.CreateStaticEntity(ent, new Vector2(cell.X, cell.Y), 
                    CollisionClass.Sensor, bbox2);
                // Each card picks one of two animations at random and, with a second even chance,
                // faces right instead of up.
                if (rand.NextDouble() > .5) {
                    AnimationSystem.CreateEntity(ent, cardseq1, Animation.Default, Direction.Up);
                }
                else {
                    AnimationSystem.CreateEntity(ent, cardseq2, Animation.Default, Direction.Up);
                }
                if (rand.NextDouble() > .5) {
                    AnimationSystem.SetDirection(ent, Direction.Right);
                }
                objects.Add(ent, new ObjData(ObjType.Card, 0));
            }
            else {
                // Matching entry i makes a full-tile sensor registered as checkpoint i.
                for (int i = 0; i < COL_CHECKPOINT.Length; i++) {
                    if (color == COL_CHECKPOINT[i]) {
                        int ent = NewEntity();
                        TileWorld.CreateEntity(ent, new Vector2(cell.X, cell.Y), Vector2.Zero, CollisionClass.Sensor, bbox);
                        objects.Add(ent, new ObjData(ObjType.Checkpoint, i));
                    }
                }
                // This colour places a solid full-tile wall with a looping mumble sound at the
                // cell.
                if (color == new Color(128, 128, 0)) {
                    int ent = NewEntity();
                    TileWorld.CreateStaticEntity(ent, new Vector2(cell.X, cell.Y), CollisionClass.Wall, new BoundingBox2(Vector2.Zero, Vector2.One));
                    SoundSystem.LoopSFX(mumble[rand.Next(2)], 1f, new Vector2(cell.X, cell.Y));
                }
                for (int p = 0; p < COL_PATROL.Length; p ++) {
                    if (color == COL_PATROL[p]) {
                        // For the first cell of this colour, make the robot and a patrol whose two
                        // waypoints both start at this cell.
                        if(patrols[p] == null) {
                            int robo = Utils.MakeRobot(cell);
                            List<Vector2> checks = new List<Vector2>();
                            checks.Add(new Vector2(cell.X, cell.Y));
                            checks.Add(new Vector2(cell.X, cell.Y));
                            patrols[p] = new Patrol(robo, checks);
                            Utils.AddPatrol(patrols[p]);
                            SoundSystem.LoopSFX(mumble[rand.Next(2)], 1f, new Vector2(cell.X, cell.Y));
                        }
                        else {
                            // A later cell of the same colour replaces the second waypoint; with
                            // three or more such cells, the last one read wins.
                            patrols[p].Checkpoints[1] = new Vector2(cell.X, cell.Y);
                        }
                    }
                }
            }
        }
    }
}
