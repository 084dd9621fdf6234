/*
 * Lays out three worlds of ten level buttons and enables the buttons up to the Unlocked count from
 * the saved progress. A click clears any saved board, hides the map and plays that level's rules
 * in a modal GameForm. When the game closes the map comes back and the buttons are refreshed,
 * since a win may have unlocked the next level. Back and Esc close the map.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace HauntedMatch
{
    /// <summary>
    /// Arcade Mode's world map: three worlds of ten levels, a button a level, open up to the
    /// highest unlocked level.
    /// </summary>
    public class WorldMapForm : Form
    {
        private readonly List<Button> _levels = new List<Button>();

        private static readonly Color Gold = Color.FromArgb(255, 205, 92);
        private static readonly Color Ink = Color.FromArgb(232, 236, 248);

        public WorldMapForm()
        {
            Text = "Haunted Match - Arcade";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(468, 693);
            WindowDrag.Enable(this);
            BackColor = Color.FromArgb(16, 15, 20);
            ForeColor = Ink;
            KeyPreview = true;

            Label title = new Label { Text = "ARCADE  MODE", Font = new Font("Segoe UI", 18f, FontStyle.Bold),
                ForeColor = Gold, AutoSize = true, Location = new Point(20, 14) };
            Controls.Add(title);
            for (int w = 0; w < 3; w++) {
                // Each world takes a 180 px block: its title, then two rows of five buttons.
                int top = 70 + w * 180;
                Controls.Add(new Label { Text = "World " + (w + 1), Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                    ForeColor = Gold, AutoSize = true, Location = new Point(22, top) });
                for (int i = 0; i < 10; i++) {
                    // Level numbers start at 1: world index 1, slot 3 is level 14. n is declared
                    // inside the loop, so each click handler keeps its own number.
                    int n = w * 10 + i + 1;
                    // i % 5 picks the column at an 86 px pitch, and i / 5 picks the row at a 66 px
                    // pitch.
                    Button b = MakeButton(n.ToString(), new Point(24 + (i % 5) * 86, top + 34 + (i / 5) * 66), new Size(72, 56));
                    b.Click += delegate { Play(n); };
                    _levels.Add(b);
                    Controls.Add(b);
                }
            }
            Button back = MakeButton("Back", new Point(179, 630), new Size(110, 44));
            back.Click += delegate { Close(); };
            Controls.Add(back);
            RefreshLevels();
        }

        private Button MakeButton(string text, Point loc, Size size)
        {
            return new Button
            {
                Text = text, Location = loc, Size = size,
                FlatStyle = FlatStyle.Flat, FlatAppearance = { BorderColor = Gold, BorderSize = 2 },
                BackColor = Color.FromArgb(28, 24, 14), ForeColor = Ink,
                Font = new Font("Segoe UI", 12f, FontStyle.Bold)
            };
        }

        private void RefreshLevels()
        {
            int open = GameProgress.Load().Unlocked;
            // Button i plays level i + 1, so an Unlocked value of 3 enables levels 1 to 3 and
            // disables the rest.
            for (int i = 0; i < _levels.Count; i++) _levels[i].Enabled = i + 1 <= open;
        }

        /// <summary>
        /// Arcade level n: the player's settings with n - 1 more completions to win, and tiles
        /// dealt by a Random seeded with n.
        /// </summary>
        public static LevelConfig LevelRules(int n)
        {
            GameSettings s = GameSettings.Current;
            // Seeding with n gives the same deal every time level n is played, and the goal grows
            // by one per level, so level 4 needs GoalCompletions + 3.
            return LevelConfig.Generate(s.ActiveTypes, s.CompleteLevel, s.GoalCompletions + n - 1, new Random(n), s.Rows, s.Cols, n);
        }

        private void Play(int n)
        {
            // A new level replaces the saved board, as Endless Mode does.
            GameProgress prog = GameProgress.Load();
            // Clearing the flag before the game starts means Continue cannot resume an older
            // board.
            prog.HasSavedBoard = false;
            prog.Save();
            Hide();
            // ShowDialog blocks until the game closes, and the using block then disposes the form.
            using (GameForm gf = new GameForm(LevelRules(n), false)) { gf.ShowDialog(this); }
            Show();
            // Hiding a modal dialog may end it; the map stays open.
            DialogResult = DialogResult.None;
            // End may have unlocked a new level, so the buttons are read again.
            RefreshLevels();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) Close();
            else base.OnKeyDown(e);
        }
    }
}
