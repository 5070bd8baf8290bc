/*
 * Turns colour-coded map cells into coffee pipe tiles. Initialize loads the sprites and builds
 * coffeeMap from the rows of COLS. ObjectAdded then files each matching cell, with its type, into
 * the path dictionary for that row. InitializeDone picks a sprite for every recorded cell, using
 * the neighbours of stream cells, and creates a static wall entity for each one. It then clears
 * paths and coffeeMap, so cells must be reported between Initialize and InitializeDone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Kumquat;

namespace Kumquat.Levels {
	public class CoffeeLevel : Kumquat.Level {
		private enum CoffeeType { Pot, Stream, HorzCross, VertCross }
		

		private AnimationSequence corner_tl;
		private AnimationSequence corner_tr;
		private AnimationSequence corner_bl;
		private AnimationSequence corner_br;
		private AnimationSequence drain_t;
		private AnimationSequence drain_b;
		private AnimationSequence drain_l;
		private AnimationSequence drain_r;
		private AnimationSequence cross;
		private AnimationSequence vert;
		private AnimationSequence horz;

		private struct CoffeeCode {
			public CoffeeType Type;
			public int Index;
			public CoffeeCode(CoffeeType t, int i) {
				Type = t;
				Index = i;
			}
		}
		
		private struct CoffeeCode2 {
			public CoffeeType Type1;
			public CoffeeType Type2;
			public int Index1;
			public int Index2;
			public CoffeeCode2(CoffeeType t1, int i1, CoffeeType t2, int i2) {
				Type1 = t1;
				Index1 = i1;
				Type2 = t2;
				Index2 = i2;
			}
		}
		
		/// <summary>
		/// Each row describes one path. Column 0 is its pot colour, column 1 its stream colour,
		/// column 2 its horizontal crossing and column 3 its vertical crossing; Black in column 2
		/// or 3 means the row has no crossing of that kind.
		/// </summary>
		private static readonly Color[,] COLS = {
			{ new Color(234, 247, 32),	new Color(74, 233, 74),		new Color(0, 35, 215),		new Color(0, 0, 0)},
			{ new Color(234, 247, 33),	new Color(247, 32, 67),		new Color(0, 35, 216),		new Color(9, 46, 231)},
			{ new Color(234, 247, 34),	new Color(247, 32, 68),		new Color(0, 35, 217),		new Color(0, 0, 0)},
			{ new Color(234, 247, 35),	new Color(74, 233, 75),		new Color(0, 35, 218),		new Color(9, 46, 232)},
			{ new Color(234, 247, 36),	new Color(247, 32, 69),		new Color(0, 35, 219),		new Color(9, 46, 233)},
			{ new Color(234, 247, 37),	new Color(247, 32, 70),		new Color(0, 35, 220),		new Color(9, 46, 234)},
			{ new Color(234, 247, 38),	new Color(239, 41, 209),	new Color(9, 46, 235),		new Color(0, 0, 0)},
			{ new Color(234, 247, 39),	new Color(239, 41, 210),	new Color(9, 46, 236),		new Color(0, 0, 0)},
			{ new Color(234, 247, 40),	new Color(74, 233, 76),		new Color(0, 35, 221),		new Color(0, 0, 0)},
			{ new Color(234, 247, 41),	new Color(239, 41, 211),	new Color(0, 35, 222),		new Color(0, 0, 0)},
			{ new Color(234, 247, 42),	new Color(247, 32, 71),		new Color(0, 35, 223),		new Color(0, 0, 0)},
			{ new Color(234, 247, 43),	new Color(247, 32, 72),		new Color(0, 35, 225),		new Color(0, 0, 0)},
			{ new Color(234, 247, 44),	new Color(247, 32, 73),		new Color(9, 46, 237),		new Color(0, 0, 0)},
			{ new Color(234, 247, 45),	new Color(74, 233, 77),		new Color(0, 35, 226),		new Color(9, 46, 238)},
		};

		private IDictionary<Color, CoffeeCode> coffeeMap = new Dictionary<Color, CoffeeCode>();
		private IDictionary<Color, CoffeeCode2> coffeeMap2 = new Dictionary<Color, CoffeeCode2>();
		/// <summary>
		/// Indexed by COLS row, mapping each cell of that path to its tile type; it is null outside
		/// the Initialize to InitializeDone window.
		/// </summary>
		private IDictionary<Cell, CoffeeType>[] paths = null;
			
		public override void Initialize() {
			// COLS.Length counts every element of the 2D array (14 × 4 = 56), so there are 56
			// dictionaries, while only indices 0–13 are ever filled by ObjectAdded.
			paths = new IDictionary<Cell, CoffeeType>[COLS.Length];
			for (int i = 0; i < paths.Length; i++) {
				paths[i] = new Dictionary<Cell, CoffeeType>(32);
			}
			
			var s = "coffee_sheet";
			corner_tl = Utils.make_static_seq(s, new Cell(0, 0));
			corner_tr = Utils.make_static_seq(s, new Cell(3, 0));
			corner_bl = Utils.make_static_seq(s, new Cell(0, 3));
			corner_br = Utils.make_static_seq(s, new Cell(3, 3));
			
			drain_t = Utils.make_static_seq(s, new Cell(0, 2));
			drain_b = Utils.make_static_seq(s, new Cell(0, 1));
			drain_l = Utils.make_static_seq(s, new Cell(1, 1));
			drain_r = Utils.make_static_seq(s, new Cell(1, 2));
			
			vert = Utils.make_static_seq(s, new Cell(2, 1));
			horz = Utils.make_static_seq(s, new Cell(3, 1));
			cross = Utils.make_static_seq(s, new Cell(2, 0));
			
			/* Make the color lookup tables. */
			for (int i = 0; i < COLS.GetLength(0); i++) {
				coffeeMap.Add(COLS[i, 0], new CoffeeCode(CoffeeType.Pot, i));
				coffeeMap.Add(COLS[i, 1], new CoffeeCode(CoffeeType.Stream, i));
				if (COLS[i,2] != Color.Black) {
					coffeeMap.Add(COLS[i, 2], new CoffeeCode(CoffeeType.HorzCross, i));
				}
				
				if (COLS[i,3] != Color.Black) {
					coffeeMap.Add(COLS[i, 3], new CoffeeCode(CoffeeType.VertCross, i));
				}
			}
			
			
			
			
			
			/* Continue on with the Core's initialization. */
			base.Initialize();
		}

		/// <summary>
		/// Returns the cells of the same path, and the crossings of any path (a crossing has the
		/// colour of only one of the two paths through it), that share an edge with cell
		/// (Manhattan distance exactly 1); diagonal neighbours are not counted.
		/// </summary>
		private IEnumerable<Cell> FilterAdjacent(IDictionary<Cell,CoffeeType> path, Cell cell) {
			var adj = new List<Cell>();
			// Scans every cell of every path, so each call costs time in proportion to the total
			// number of recorded tiles.
			foreach (var other in paths) {
				foreach (var kv in other) {
					int dx = Math.Abs(kv.Key.X - cell.X);
					int dy = Math.Abs(kv.Key.Y - cell.Y);
					if (dx + dy == 1 && (other == path || kv.Value == CoffeeType.HorzCross || kv.Value == CoffeeType.VertCross)) {
						adj.Add(kv.Key);
					}
				}
			}
			
			return adj;
		}
		
		public override void InitializeDone() {
			// Every recorded cell becomes exactly one entity; only stream tiles look at their
			// neighbours.
			for (int i = 0; i < paths.Length; i++) {
				var path = paths[i];
				
				foreach (var kv in path) {
					var e = NewEntity();

					AnimationSequence anim = null;

					switch (kv.Value) {
						case CoffeeType.Pot:
							// Pots always use the same drain sprite, whatever their surroundings.
							anim = drain_b;
							break;
							
						case CoffeeType.Stream:
							// A stream tile must have exactly two neighbours, in its own path or
							// crossings: a third makes adj[ind++] overflow the array, and fewer
							// leaves default (0,0) cells that are read as offsets.
							var adj = new Cell[2];
							int ind = 0;
							foreach (var cell in FilterAdjacent(path, kv.Key)) {
								adj[ind++] = cell;
							}
							
							var c0 = kv.Key;
							int x0 = adj[0].X - c0.X;
							int y0 = adj[0].Y - c0.Y;
							int x1 = adj[1].X - c0.X;
							int y1 = adj[1].Y - c0.Y;
							
							// Offsets are measured from the stream cell to its two neighbours. For
							// example, neighbours at (x+1, y) and (x, y+1) give x0 = 1 and y1 = 1,
							// so the first two tests fail and the cell gets corner_tl. Neighbours
							// on both sides give nonzero x0 and x1, which means horz.
							if (x0 != 0 && x1 != 0) {
								anim = horz;
							} else if (y0 != 0 && y1 != 0) {
								anim = vert;
							} else if (x0 >  0 && y1 >  0) {
								anim = corner_tl;
							} else if (x0 <  0 && y1 >  0) {
								anim = corner_tr;
							} else if (x0 >  0 && y1 <  0) {
								anim = corner_bl;
							} else if (x0 <  0 && y1 >  0) {
								// These branches repeat the corner tests with the two neighbours
								// swapped, because FilterAdjacent returns them in no fixed
								// direction order.
								anim = corner_br;
							} else if (x1 >  0 && y0 >  0) {
								anim = corner_tl;
							} else if (x1 <  0 && y0 >  0) {
								anim = corner_tr;
							} else if (x1 >  0 && y0 <  0) {
								anim = corner_bl;
							} else {
								anim = corner_br;
							}
							break;
							
						case CoffeeType.HorzCross:
							// Both crossing types share one sprite, and each crossing cell is
							// drawn once, by the path whose colour it carries.
							anim = cross;
							break;
							
						case CoffeeType.VertCross:
							anim = cross;
							break;
					}
				
					// Each tile occupies one unit cell at its map coordinates and blocks movement
					// as a wall.
					TileWorld.CreateStaticEntity(e, new Vector2(kv.Key.X, kv.Key.Y), 
						CollisionClass.Wall, new BoundingBox2(Vector2.Zero, Vector2.One));
					
					AnimationSystem.CreateEntity(e, anim, Animation.Default, Direction.Up);
				}
			}
			
			// Releases the lookup tables after use; a later ObjectAdded would find coffeeMap null.
			paths = null;
			coffeeMap = null;
		}

        public override void Update(GameTime time) {
            base.Update(time);


        }

        public override void Render(GameTime time) {
            // This should be called at the END of the render list, just before this is returned
            base.Render(time);
        }

        public override void ObjectAdded(Cell cell, Color color) {
            // Shared objects are handled for every colour first; colours missing from coffeeMap
            // add nothing to any path.
            Utils.AddCommonObject(cell, color);
			CoffeeCode code;
			if (coffeeMap.TryGetValue(color, out code)) {
				// Dictionary.Add throws if the same cell is reported twice for one path.
				paths[code.Index].Add(cell, code.Type);
			}
		}
	}

}
