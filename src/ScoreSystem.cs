using System;
using System.Collections.Generic;

namespace HauntedMatch
{
    /// <summary>
    /// Deterministic point awards for merge results. The award table is keyed by the product
    /// level just created; larger groups and longer chains multiply the award, and a completing
    /// merge adds the level's base points on top.
    /// </summary>
    public class ScoreSystem
    {
        /// <summary>Lifetime score across all games.</summary>
        public int Total;
        /// <summary>Score earned in the current game.</summary>
        public int Current;
        /// <summary>Last awarded amount, for HUD popups.</summary>
        public int LastAward;

        /// <summary>
        /// The table is indexed by level, and level 0 awards nothing.
        /// </summary>
        private static readonly int[] PerLevel =
            { 0, 10, 25, 70, 180, 400, 700, 1200, 2000, 3200, 5000 };

        public int MergePoints(int level, int count, int chainStep, bool completes)
        {
            // Levels past the table grow by 1.7 per level; for example, level 11 gives 5000 × 1.7
            // = 8500.
            int basePts = level >= 0 && level < PerLevel.Length
                ? PerLevel[level]
                : (int)(PerLevel[PerLevel.Length - 1] * Math.Pow(1.7, level - (PerLevel.Length - 1)));
            // Groups of up to 3 score 1x, and each extra tile adds 0.5; for example, 5 tiles give
            // 2x.
            float countMul = 1f + 0.5f * Math.Max(0, count - 3);
            // Steps up to 1 score 1x, and each later step adds 0.3; for example, step 3 gives
            // 1.6x.
            float chainMul = 1f + 0.3f * Math.Max(0, chainStep - 1);
            int p = (int)Math.Round(basePts * countMul * chainMul);
            // The completion bonus is the unmultiplied base. For example, level 3, 4 tiles, step 2
            // gives 70 × 1.5 × 1.3 ≈ 136, plus 70 = 206.
            if (completes) p += basePts;
            return p;
        }

        public int AwardWave(List<MergeGroup> wave, int chainStep)
        {
            int sum = 0;
            // A null wave still zeroes LastAward.
            if (wave != null)
                foreach (MergeGroup gr in wave)
                    sum += MergePoints(gr.NewTier, gr.Sources.Count, chainStep, gr.Completes);
            Total += sum;
            Current += sum;
            LastAward = sum;
            return sum;
        }

        public void ResetCurrent()
        {
            // Total is kept across games.
            Current = 0;
            LastAward = 0;
        }
    }
}
