using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace HauntedMatch
{
    /// <summary>
    /// The player's progress, in progress.dat beside settings.dat in the same key=value format:
    /// the highest unlocked arcade level, the lifetime score and the saved game that Continue
    /// resumes. A missing or bad file gives the defaults.
    /// </summary>
    public class GameProgress
    {
        public bool HasSavedBoard;
        public int Unlocked = 1;      // highest arcade level that can be played
        public int Total;             // lifetime score, ScoreSystem.Total
        // The saved game: its LevelConfig values, cells, score, completions and next tile.
        public List<TileType> Types = new List<TileType>();
        public int CompleteLevel, GoalCompletions, Rows, Cols, Level;
        public string Cells = "";     // a cell an entry, column by column: tier * 10 + type, 0 empty
        public int Score, Completions;
        public TileType Next;

        public static GameProgress Load()
        {
            GameProgress g = new GameProgress();
            try {
                string p = GameSettings.PathOnDisk("progress.dat");
                if (!File.Exists(p)) return g;
                foreach (string raw in File.ReadAllLines(p)) {
                    int eq = raw.IndexOf('=');
                    if (eq <= 0) continue;
                    string key = raw.Substring(0, eq), val = raw.Substring(eq + 1);
                    int v = GameSettings.ToInt(val, 0);
                    if (key == "Types") {
                        foreach (string t in val.Split(',')) {
                            int x; if (int.TryParse(t, out x) && x >= 0 && x <= 5) g.Types.Add((TileType)x);
                        }
                    }
                    else if (key == "HasSavedBoard") g.HasSavedBoard = val == "1";
                    else if (key == "Unlocked") g.Unlocked = Math.Max(1, v);
                    else if (key == "Total") g.Total = v;
                    else if (key == "CompleteLevel") g.CompleteLevel = v;
                    else if (key == "GoalCompletions") g.GoalCompletions = v;
                    else if (key == "Rows") g.Rows = v;
                    else if (key == "Cols") g.Cols = v;
                    else if (key == "Level") g.Level = v;
                    else if (key == "Cells") g.Cells = val;
                    else if (key == "Score") g.Score = v;
                    else if (key == "Completions") g.Completions = v;
                    else if (key == "Next") g.Next = (TileType)Math.Max(0, Math.Min(5, v));
                }
            } catch { }
            return g;
        }

        /// <summary>Write failures are swallowed, as in GameSettings.Save.</summary>
        public void Save()
        {
            try {
                string[] ts = new string[Types.Count];
                for (int i = 0; i < ts.Length; i++) ts[i] = ((int)Types[i]).ToString();
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("HasSavedBoard=" + (HasSavedBoard ? "1" : "0"));
                sb.AppendLine("Unlocked=" + Unlocked);
                sb.AppendLine("Total=" + Total);
                sb.AppendLine("Types=" + string.Join(",", ts));
                sb.AppendLine("CompleteLevel=" + CompleteLevel);
                sb.AppendLine("GoalCompletions=" + GoalCompletions);
                sb.AppendLine("Rows=" + Rows);
                sb.AppendLine("Cols=" + Cols);
                sb.AppendLine("Level=" + Level);
                sb.AppendLine("Cells=" + Cells);
                sb.AppendLine("Score=" + Score);
                sb.AppendLine("Completions=" + Completions);
                sb.AppendLine("Next=" + (int)Next);
                File.WriteAllText(GameSettings.PathOnDisk("progress.dat"), sb.ToString());
            } catch { }
        }

        /// <summary>Keeps the running game, so Continue resumes it.</summary>
        public void Store(Board b)
        {
            LevelConfig c = b.Config;
            HasSavedBoard = true;
            Types = new List<TileType>(c.Types);
            CompleteLevel = c.CompleteLevel; GoalCompletions = c.GoalCompletions;
            Rows = c.Rows; Cols = c.Cols; Level = c.Level;
            string[] cells = new string[c.Cols * c.Rows];
            for (int i = 0; i < cells.Length; i++) {
                Tile t = b.Cells[i / c.Rows, i % c.Rows];
                cells[i] = (t.Tier == 0 ? 0 : t.Tier * 10 + (int)t.Type).ToString();
            }
            Cells = string.Join(",", cells);
            Score = b.Score.Current; Completions = b.Completions; Next = b.Next;
        }

        /// <summary>The saved game, scored into score; null where none can be read.</summary>
        public Board Restore(ScoreSystem score)
        {
            if (!HasSavedBoard) return null;
            LevelConfig c = LevelConfig.Generate(Types, CompleteLevel, GoalCompletions, null, Rows, Cols, Level);
            string[] cells = Cells.Split(',');
            if (cells.Length != c.Cols * c.Rows) return null;
            Board b = new Board(c, score);
            for (int i = 0; i < cells.Length; i++) {
                int v = GameSettings.ToInt(cells[i], 0);
                if (v != 0) b.Cells[i / c.Rows, i % c.Rows] = new Tile { Type = (TileType)(v % 10), Tier = v / 10 };
            }
            b.Next = Next; b.Completions = Completions; score.Current = Score;
            return b;
        }

        /// <summary>The game is over: the saved game is cleared, and an arcade win unlocks the next level.</summary>
        public void EndGame(Board b)
        {
            HasSavedBoard = false;
            if (b.Won && b.Config.Level > 0) Unlocked = Math.Max(Unlocked, b.Config.Level + 1);
        }
    }
}
