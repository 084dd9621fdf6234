using System;
using System.Collections.Generic;
using System.Drawing;

namespace HauntedMatch
{
    /// <summary>One cell's tile; Tier 0 is an empty cell.</summary>
    public struct Tile
    {
        public TileType Type;
        public int Tier;
    }

    /// <summary>One merge in a wave: the group of Sources that leaves and the product it makes.</summary>
    public class MergeGroup
    {
        public TileType Type;
        /// <summary>The level the merge creates.</summary>
        public int NewTier;
        /// <summary>The cells merged, as (column, row).</summary>
        public List<Point> Sources;
        /// <summary>The cell where the product lands: the group's lowest cell, leftmost on a tie.</summary>
        public Point Target;
        /// <summary>NewTier reached the level that completes a tile, so the product clears.</summary>
        public bool Completes;
    }

    /// <summary>
    /// The game's rules, without a window. Cells are hex cells in columns, odd columns half a
    /// cell lower; row Rows-1 is the bottom. Cells[col, row].
    /// </summary>
    public class Board
    {
        public readonly LevelConfig Config;
        public readonly ScoreSystem Score;
        public readonly Tile[,] Cells;
        public TileType Next;
        public int Completions;
        /// <summary>Called after each wave is scored, with the wave and its chain step.</summary>
        public Action<List<MergeGroup>, int> WaveScored;

        public Board(LevelConfig cfg, ScoreSystem score)
        {
            Config = cfg;
            Score = score;
            Cells = new Tile[cfg.Cols, cfg.Rows];
            Next = Deal();
        }

        public bool Won { get { return Completions >= Config.GoalCompletions; } }
        public bool Lost
        {
            get {
                if (Won) return false;
                foreach (Tile t in Cells) if (t.Tier == 0) return false;
                return true;
            }
        }

        private TileType Deal() { return Config.Types[Config.Rng.Next(Config.Types.Count)]; }

        /// <summary>
        /// Puts the next tile (tier 1) in the lowest empty cell of the column and deals a new
        /// one. A full column takes nothing and returns false.
        /// </summary>
        public bool Place(int col)
        {
            for (int r = Config.Rows - 1; r >= 0; r--) {
                if (Cells[col, r].Tier != 0) continue;
                Cells[col, r] = new Tile { Type = Next, Tier = 1 };
                Next = Deal();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves waves until none is left, scoring each at its chain step (1, 2, 3...). Returns
        /// the number of waves.
        /// </summary>
        public int Resolve()
        {
            int step = 0;
            List<MergeGroup> wave;
            while ((wave = FindWave()).Count > 0) {
                step++;
                // Every group leaves first, then the products land, so no product is merged away
                // by a neighbouring group of the same wave.
                foreach (MergeGroup g in wave)
                    foreach (Point p in g.Sources) Cells[p.X, p.Y] = new Tile();
                foreach (MergeGroup g in wave) {
                    if (g.Completes) Completions++;
                    else Cells[g.Target.X, g.Target.Y] = new Tile { Type = g.Type, Tier = g.NewTier };
                }
                Fall();
                Score.AwardWave(wave, step);
                if (WaveScored != null) WaveScored(wave, step);
            }
            return step;
        }

        /// <summary>Every group of 3 or more connected tiles of the same type and tier.</summary>
        public List<MergeGroup> FindWave()
        {
            List<MergeGroup> wave = new List<MergeGroup>();
            bool[,] seen = new bool[Config.Cols, Config.Rows];
            for (int c = 0; c < Config.Cols; c++)
                for (int r = 0; r < Config.Rows; r++) {
                    Tile t = Cells[c, r];
                    if (t.Tier == 0 || seen[c, r]) continue;
                    List<Point> group = new List<Point>();
                    Stack<Point> open = new Stack<Point>();
                    open.Push(new Point(c, r));
                    seen[c, r] = true;
                    while (open.Count > 0) {
                        Point p = open.Pop();
                        group.Add(p);
                        foreach (Point n in Neighbours(p.X, p.Y)) {
                            Tile o = Cells[n.X, n.Y];
                            if (seen[n.X, n.Y] || o.Tier != t.Tier || o.Type != t.Type) continue;
                            seen[n.X, n.Y] = true;
                            open.Push(n);
                        }
                    }
                    if (group.Count < 3) continue;
                    Point target = group[0];
                    foreach (Point p in group)
                        if (p.Y > target.Y || (p.Y == target.Y && p.X < target.X)) target = p;
                    wave.Add(new MergeGroup {
                        Type = t.Type, NewTier = t.Tier + 1, Sources = group, Target = target,
                        Completes = t.Tier + 1 >= Config.CompleteLevel
                    });
                }
            return wave;
        }

        /// <summary>
        /// Above and below in the same column; in the columns either side, rows r-1 and r when c
        /// is even, rows r and r+1 when c is odd.
        /// </summary>
        public IEnumerable<Point> Neighbours(int c, int r)
        {
            int up = c % 2 == 0 ? r - 1 : r;
            Point[] all = {
                new Point(c, r - 1), new Point(c, r + 1),
                new Point(c - 1, up), new Point(c - 1, up + 1), new Point(c + 1, up), new Point(c + 1, up + 1)
            };
            foreach (Point p in all)
                if (p.X >= 0 && p.X < Config.Cols && p.Y >= 0 && p.Y < Config.Rows) yield return p;
        }

        /// <summary>Tiles above empty cells fall down their column.</summary>
        private void Fall()
        {
            for (int c = 0; c < Config.Cols; c++) {
                int dst = Config.Rows - 1;
                for (int r = Config.Rows - 1; r >= 0; r--) {
                    if (Cells[c, r].Tier == 0) continue;
                    Tile t = Cells[c, r];
                    Cells[c, r] = new Tile();
                    Cells[c, dst--] = t;
                }
            }
        }
    }
}
