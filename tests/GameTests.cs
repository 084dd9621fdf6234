/*
 * Tests the game window and the board rules. The window tests drive GameForm by simulated clicks
 * and read its private board and effects, and the board tests set cells by hand and check merges,
 * cascades, scoring, completions, neighbours and the win and loss states.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HauntedMatch;
using Xunit;

namespace HauntedMatch.Tests
{
    public class GameTests
    {
        /// <summary>
        /// A shared tier-1 ghost; Tile is compared by value in the assertions.
        /// </summary>
        private static readonly Tile G1 = new Tile { Type = TileType.Ghost, Tier = 1 };

        /// <summary>A board that deals only ghosts.</summary>
        private static Board Ghosts(int completeLevel, int goal = 8, int rows = 10, int cols = 8)
        {
            // Every entry is Ghost, so whatever index the dealer draws, the tile is a ghost.
            List<TileType> ghosts = new List<TileType> { TileType.Ghost, TileType.Ghost, TileType.Ghost };
            // Seed 1 and level 0, the Endless level number.
            return new Board(LevelConfig.Generate(ghosts, completeLevel, goal, new Random(1), rows, cols, 0), new ScoreSystem());
        }

        private static void Drop(GameForm f, int col)
        {
            // The column's centre x is taken from row 0. y = 400 lies between the HUD band and the
            // foot, so ColumnAt treats the click as a board click.
            PointF p = (PointF)Ui.Call(f, "Center", col, 0);
            Ui.Click(f, (int)p.X, 400);
        }

        [Fact]
        public void EndlessModeDropsMergesScoresAndFiresEffects()
        {
            Ui.Reset();
            GameSettings s = new GameSettings { ActiveTypes = new List<TileType> { TileType.Ghost, TileType.Ghost, TileType.Ghost } };
            using (GameForm f = new GameForm(s.ToLevelConfig(), false)) {
                f.Show();
                // The three ghosts stack in rows 9, 8 and 7 and merge into one tier-2 ghost in the
                // bottom row, scoring 25.
                for (int i = 0; i < 3; i++) Drop(f, 0);
                Board b = (Board)Ui.Field(f, "_board");
                Assert.Equal(new Tile { Type = TileType.Ghost, Tier = 2 }, b.Cells[0, 9]);
                Assert.Equal(new Tile(), b.Cells[0, 8]);
                Assert.Equal(25, b.Score.Current);
                Assert.True(((EffectSystem)Ui.Field(f, "_fx")).Active);
            }
        }

        [Fact]
        public void ContinueResumesTheBoardLeftMidGame()
        {
            Ui.Reset();
            Board before;
            using (GameForm f = new GameForm(GameSettings.Current.ToLevelConfig(), false)) {
                f.Show();
                Drop(f, 2);
                Drop(f, 3);
                before = (Board)Ui.Field(f, "_board");
                // Set just before closing, so the stored save must carry these exact values.
                before.Score.Current = 70;
                before.Score.Total = 500;
                // Closing mid-game goes through OnFormClosed, which stores the board.
                f.Close();
            }
            using (MenuForm m = new MenuForm()) Assert.True(Ui.Find<Control>(m, "Continue").Enabled);
            // A null config with resume must take everything from the save.
            using (GameForm f = new GameForm(null, true)) {
                Board after = (Board)Ui.Field(f, "_board");
                Assert.Equal(before.Cells.Cast<Tile>(), after.Cells.Cast<Tile>());
                Assert.Equal(before.Next, after.Next);
                Assert.Equal(70, after.Score.Current);
                Assert.Equal(500, after.Score.Total);
                Assert.Equal(before.Config.Types, after.Config.Types);
            }
        }

        [Fact]
        public void ContinueWithoutAReadableSaveStartsANewGame()
        {
            Ui.Reset();
            // The Cells value cannot be parsed, so Restore fails and a fresh board starts, while
            // the Total of 40 is still read.
            File.WriteAllText(Ui.DataFile("progress.dat"), "HasSavedBoard=1\nRows=10\nCols=8\nCells=oops\nTotal=40\n");
            using (GameForm f = new GameForm(null, true)) {
                Board b = (Board)Ui.Field(f, "_board");
                Assert.True(b.Cells.Cast<Tile>().All(t => t.Tier == 0));
                Assert.Equal(GameSettings.Current.ActiveTypes, b.Config.Types);
                Assert.Equal(40, b.Score.Total);
            }
        }

        [Fact]
        public void ArcadeLevelRulesAndAWinUnlockingTheNext()
        {
            Ui.Reset();
            LevelConfig cfg = WorldMapForm.LevelRules(4);
            Assert.Equal(4, cfg.Level);
            Assert.Equal(GameSettings.Current.GoalCompletions + 3, cfg.GoalCompletions);
            Board b = new Board(cfg, new ScoreSystem());
            // The board deals its first tile by the same draw as a fresh Random(4).
            Assert.Equal(cfg.Types[new Random(4).Next(cfg.Types.Count)], b.Next);

            // Reaching the goal makes a win. EndGame must clear the saved board and open level 5
            // but not level 6.
            b.Completions = cfg.GoalCompletions;
            GameProgress p = GameProgress.Load();
            p.HasSavedBoard = true;
            p.EndGame(b);
            p.Save();
            Assert.False(GameProgress.Load().HasSavedBoard);
            using (WorldMapForm m = new WorldMapForm()) {
                Assert.True(Ui.Find<Button>(m, "5").Enabled);
                Assert.False(Ui.Find<Button>(m, "6").Enabled);
            }
        }

        [Fact]
        public void LevelConfigRangeChecksItsCounts()
        {
            // Out-of-range input: two types fall back to Ghost, Pumpkin and Bat; the complete
            // level of 9 becomes 6, the goal of 1 becomes 3, one row becomes 3 and 40 columns
            // become 16; a null Random is replaced.
            LevelConfig c = LevelConfig.Generate(new List<TileType> { TileType.Skull, TileType.Flame }, 9, 1, null, 1, 40, 0);
            Assert.Equal("Ghost,Pumpkin,Bat", string.Join(",", c.Types));
            Assert.Equal(6, c.CompleteLevel);
            Assert.Equal(3, c.GoalCompletions);
            Assert.Equal(3, c.Rows);
            Assert.Equal(16, c.Cols);
            Assert.NotNull(c.Rng);
        }

        [Fact]
        public void HexNeighboursDependOnTheColumnsParity()
        {
            // In even column 2 the neighbours are the cells above and below, then rows 4 and 5 of
            // columns 1 and 3. Odd column 1 sits half a cell lower, so its side neighbours are
            // rows 5 and 6. Corner (0, 9) keeps only three cells inside the board.
            Board b = Ghosts(3);
            Assert.Equal(new[] { new Point(2, 4), new Point(2, 6), new Point(1, 4), new Point(1, 5), new Point(3, 4), new Point(3, 5) },
                b.Neighbours(2, 5));
            Assert.Equal(new[] { new Point(1, 4), new Point(1, 6), new Point(0, 5), new Point(0, 6), new Point(2, 5), new Point(2, 6) },
                b.Neighbours(1, 5));
            Assert.Equal(new[] { new Point(0, 8), new Point(1, 8), new Point(1, 9) }, b.Neighbours(0, 9));
        }

        [Fact]
        public void AGroupMergesOnItsLowestLeftmostCellAndTilesAboveFall()
        {
            Board b = Ghosts(3);
            b.Cells[0, 9] = G1; b.Cells[1, 9] = G1; b.Cells[2, 9] = G1;
            b.Cells[1, 8] = new Tile { Type = TileType.Bat, Tier = 1 };
            // The bat above the middle ghost must fall into (1, 9) once the merge empties that
            // cell.
            b.Cells[5, 9] = G1; b.Cells[6, 9] = G1;   // a pair stays
            // Resolve returns the number of waves: one here, because the pair is too small to
            // merge.
            Assert.Equal(1, b.Resolve());
            Assert.Equal(new Tile { Type = TileType.Ghost, Tier = 2 }, b.Cells[0, 9]);
            Assert.Equal(new Tile { Type = TileType.Bat, Tier = 1 }, b.Cells[1, 9]);
            Assert.Equal(new Tile(), b.Cells[1, 8]);
            Assert.Equal(new Tile(), b.Cells[2, 9]);
            Assert.Equal(G1, b.Cells[5, 9]);
            Assert.Equal(25, b.Score.Current);
        }

        [Fact]
        public void ProductsAtTheCompleteLevelClearAndCountTowardTheWin()
        {
            // Three ghosts in column 4 merge into tier 2, which equals the complete level, so they
            // clear and count. Nine drops give three completions, which is the goal of 3.
            Board b = Ghosts(2, 3);
            List<MergeGroup> seen = null;
            b.WaveScored = delegate(List<MergeGroup> w, int step) { seen = w; };
            for (int i = 0; i < 9; i++) {
                Assert.False(b.Won);
                Assert.True(b.Place(4));
                b.Resolve();
                if (i != 2) continue;
                Assert.True(seen.Single().Completes);
                Assert.Equal(1, b.Completions);
                Assert.True(b.Cells.Cast<Tile>().All(t => t.Tier == 0));
                // After the first completion the completing merge has scored 50.
                Assert.Equal(50, b.Score.Current);
            }
            Assert.True(b.Won);
            Assert.False(b.Lost);
        }

        [Fact]
        public void ACascadeIsScoredAtChainStepTwo()
        {
            // With a complete level of 4, the tier-3 result of the cascade stays on the board.
            Board b = Ghosts(4);
            Tile g2 = new Tile { Type = TileType.Ghost, Tier = 2 };
            b.Cells[0, 9] = g2; b.Cells[0, 8] = g2;
            // Column 1's three ghosts merge at (1, 9) into tier 2. That cell touches (0, 9) and
            // (0, 8), so the three tier-2 ghosts merge at step 2 into tier 3 at (0, 9).
            b.Cells[1, 9] = G1; b.Cells[1, 8] = G1; b.Cells[1, 7] = G1;
            List<int> steps = new List<int>();
            b.WaveScored = delegate(List<MergeGroup> w, int step) { steps.Add(step); };
            Assert.Equal(2, b.Resolve());
            Assert.Equal(new[] { 1, 2 }, steps);
            Assert.Equal(new Tile { Type = TileType.Ghost, Tier = 3 }, b.Cells[0, 9]);
            // The first wave scores 25 and the cascade at step 2 scores 91.
            Assert.Equal(25 + 91, b.Score.Current);
        }

        [Fact]
        public void AFullColumnTakesNothingAndAFullBoardLoses()
        {
            // A full 3 by 3 board of distinct tiers, so nothing can merge.
            Board b = Ghosts(3, 3, 3, 3);
            for (int c = 0; c < 3; c++)
                for (int r = 0; r < 3; r++) b.Cells[c, r] = new Tile { Type = TileType.Ghost, Tier = 1 + c * 3 + r };
            Assert.False(b.Place(0));
            Assert.True(b.Lost);
            // Reaching the goal makes the board Won even when it is full, and Lost then reads
            // false.
            b.Completions = 3;
            Assert.True(b.Won);
            Assert.False(b.Lost);
        }
    }
}
