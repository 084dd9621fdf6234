using System;
using System.Collections.Generic;

namespace HauntedMatch
{
    /// <summary>The tile families, in the order of the settings' color check boxes.</summary>
    public enum TileType { Ghost, Pumpkin, Bat, Slime, Skull, Flame }

    /// <summary>
    /// The rules of one game. Level 0 is Endless Mode; level n is arcade level n.
    /// </summary>
    public class LevelConfig
    {
        public List<TileType> Types;
        public int CompleteLevel;
        public int GoalCompletions;
        public int Rows;
        public int Cols;
        public int Level;
        /// <summary>Deals the tiles.</summary>
        public Random Rng;

        public static LevelConfig Generate(List<TileType> types, int completeLevel, int goalCompletions,
            Random rng, int rows, int cols, int level)
        {
            LevelConfig c = new LevelConfig();
            // A copy, so later edits to the settings' list do not change a running game. Fewer
            // than 3 colors fall back to three, as GameSettings.Load does.
            c.Types = new List<TileType>(types);
            if (c.Types.Count < 3)
                c.Types = new List<TileType> { TileType.Ghost, TileType.Pumpkin, TileType.Bat };
            // The counts are range-checked here, where they are used; the first two ranges match
            // the settings spinners.
            c.CompleteLevel = Clamp(completeLevel, 2, 6);
            c.GoalCompletions = Clamp(goalCompletions, 3, 60);
            c.Rows = Clamp(rows, 3, 16);
            c.Cols = Clamp(cols, 3, 16);
            c.Level = level;
            c.Rng = rng ?? new Random();
            return c;
        }

        private static int Clamp(int v, int lo, int hi) { return Math.Max(lo, Math.Min(hi, v)); }
    }
}
