/*
 * Runs one game in a borderless window: the board comes from the saved progress when resuming,
 * otherwise from the level's rules, and the lifetime total always carries over from the save. A
 * timer ticks every 16 ms, advancing the effects and repainting, and OnPaint reads the effect
 * state for shake, flash and overlays. A left click on a column places the next tile and resolves
 * the board, and the board calls OnWave for each scoring wave to place effects and a score popup.
 * A win or loss ends the game through End, while closing early stores the board for Continue.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace HauntedMatch
{
    /// <summary>
    /// One game: the hex board over the level's scene, the HUD and the effects. A click on a
    /// column drops the next tile there. Closed before the game ends, the game is saved so
    /// Continue resumes it.
    /// </summary>
    public class GameForm : Form
    {
        private const int Hud = 92;    // HUD band at the top
        private const int Foot = 60;   // band for the Settings button at the bottom

        private readonly Board _board;
        private readonly ScoreSystem _score = new ScoreSystem();
        private readonly EffectSystem _fx = new EffectSystem();
        private readonly Timer _timer = new Timer();
        private readonly Bitmap _bg;
        private readonly Font _font = new Font("Segoe UI", 11f, FontStyle.Bold);
        private readonly Font _big = new Font("Segoe UI", 16f, FontStyle.Bold);
        /// <summary>
        /// Set by End before saving, so SaveProgress calls EndGame instead of Store and
        /// OnFormClosed does not save a second time; it also stops further drops.
        /// </summary>
        private bool _ended;
        // Where the window was when the button went down: a press that dragged it drops nothing.
        private Point _downAt;
        /// <summary>
        /// _frames counts paints since _fpsFrom, and _fps holds the count of the last full second.
        /// </summary>
        private int _frames, _fps;
        private DateTime _fpsFrom = DateTime.Now;

        private static readonly Color Gold = Color.FromArgb(255, 205, 92);
        private static readonly Color Ink = Color.FromArgb(232, 236, 248);

        public GameForm(LevelConfig cfg, bool resume)
        {
            Text = "Haunted Match";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(468, 693);
            WindowDrag.Enable(this);
            BackColor = Color.FromArgb(16, 15, 20);
            DoubleBuffered = true;
            KeyPreview = true;

            // The lifetime Total is always taken from the save, even when a new game starts.
            GameProgress prog = GameProgress.Load();
            _score.Total = prog.Total;
            // Restore can give null, for example when the saved cells cannot be read, and then the
            // block below starts a new game.
            if (resume) _board = prog.Restore(_score);
            if (_board == null) {
                // Only a new game zeroes the current score, so a resumed game keeps the score it
                // had.
                _score.ResetCurrent();
                // A null cfg, as Continue passes, falls back to the rules in the current settings.
                _board = new Board(cfg ?? GameSettings.Current.ToLevelConfig(), _score);
            }
            // Resolve reports each scored wave here with its chain step, so effects appear at the
            // merged cells.
            _board.WaveScored = OnWave;
            int lvl = _board.Config.Level;
            // Arcade level n shows a scene of world (n-1)/10; Endless shows world 0.
            _bg = Assets.LevelBg(lvl > 0 ? (lvl - 1) / 10 : 0, Math.Max(1, lvl));

            // The button is centred, since (468 - 110) / 2 = 179, and it sits 50 px above the
            // bottom, inside the Foot band.
            Button settings = new Button
            {
                Text = "Settings", Location = new Point(179, ClientSize.Height - 50), Size = new Size(110, 40),
                FlatStyle = FlatStyle.Flat, FlatAppearance = { BorderColor = Gold, BorderSize = 2 },
                BackColor = Color.FromArgb(28, 24, 14), ForeColor = Ink,
                Font = new Font("Segoe UI", 11f, FontStyle.Bold)
            };
            settings.Click += OnSettings;
            Controls.Add(settings);

            // Each 16 ms tick, about 60 per second, advances the effects and then requests a
            // repaint that draws their new state.
            _timer.Interval = 16;
            _timer.Tick += delegate { _fx.Update(); Invalidate(); };
            _timer.Start();
        }

        /// <summary>The cell pitch that fits the board between the HUD and the foot.</summary>
        private float Cell
        {
            get {
                // Columns are 0.87 cells apart, so Cols columns span 0.87 * (Cols - 1) + 1 cells.
                // The half-cell drop of odd columns makes the height Rows + 0.5 cells. For 8 by 10
                // in the 468 by 693 client, the width allows 444 / 7.09 ≈ 62.6, the height allows
                // 541 / 10.5 ≈ 51.5, and the smaller value wins.
                LevelConfig c = _board.Config;
                return Math.Min((ClientSize.Width - 24f) / (0.87f * (c.Cols - 1) + 1f),
                    (ClientSize.Height - Hud - Foot) / (c.Rows + 0.5f));
            }
        }

        /// <summary>Centre of a cell; columns are 0.87 cells apart and odd ones half a cell lower.</summary>
        private PointF Center(int c, int r)
        {
            float d = Cell, dx = d * 0.87f;
            // This offset centres the whole board across the width, whatever the cell size that
            // Cell chose.
            float left = (ClientSize.Width - (dx * (_board.Config.Cols - 1) + d)) / 2f;
            // y starts below the HUD band; odd columns add half a cell, and every cell adds a
            // further half to reach its centre.
            return new PointF(left + c * dx + d / 2f, Hud + r * d + (c % 2 == 1 ? d / 2f : 0f) + d / 2f);
        }

        private int ColumnAt(int x, int y)
        {
            // A click in the HUD or in the foot band selects no column.
            if (y < Hud || y > ClientSize.Height - Foot) return -1;
            for (int c = 0; c < _board.Config.Cols; c++)
                if (Math.Abs(x - Center(c, 0).X) <= Cell * 0.435f) return c;
            return -1;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _downAt = Location;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Only a left click counts, only when the window did not move between press and
            // release, and only while the game is running.
            if (e.Button != MouseButtons.Left || Location != _downAt || _ended) return;
            int col = ColumnAt(e.X, e.Y);
            // Place refuses a full column, and then nothing is played or resolved.
            if (col < 0 || !_board.Place(col)) return;
            Sound.Drop();
            // Resolve runs every merge and cascade, calling OnWave per wave, before Won and Lost
            // are checked below.
            _board.Resolve();
            Invalidate();
            if (_board.Won || _board.Lost) End();
        }

        private void OnWave(List<MergeGroup> wave, int step)
        {
            // Effects and popups are sized to half a cell.
            float rad = Cell / 2f;
            foreach (MergeGroup g in wave) {
                PointF p = Center(g.Target.X, g.Target.Y);
                // One effect per group, fired at the cell the group merges into.
                _fx.FireNextCycle(p.X, p.Y, rad, step);
            }
            // LastAward is the award of the whole wave, so the popup appears once, at the first
            // group's target.
            PointF t = Center(wave[0].Target.X, wave[0].Target.Y);
            _fx.ScorePopup(t.X, t.Y, rad, _score.LastAward);
            Sound.Merge();
        }

        private void End()
        {
            // This must precede SaveProgress, which picks EndGame over Store from this flag.
            _ended = true;
            SaveProgress();
            string msg = _board.Won ? "You won!" : "The board is full. Game over.";
            MessageBox.Show(this, msg + "\n\nScore: " + _score.Current, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Close still reaches OnFormClosed, which skips saving because _ended is set.
            Close();
        }

        private void SaveProgress()
        {
            // The save is reloaded so that only the total and the board part change and the rest
            // of the saved progress stays as it was.
            GameProgress prog = GameProgress.Load();
            prog.Total = _score.Total;
            // EndGame finishes the game: the tests show it clears the saved board and that a win
            // unlocks the next level. Store keeps the board for Continue.
            if (_ended) prog.EndGame(_board); else prog.Store(_board);
            prog.Save();
        }

        private void OnSettings(object sender, EventArgs e)
        {
            // In an arcade (story) level the gameplay rules are locked.
            using (SettingsForm sf = new SettingsForm(GameSettings.Current, _board.Config.Level > 0))
                sf.ShowDialog(this);
            // Takes the keyboard back from the closed dialog, so Esc still closes the game.
            Focus();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) Close();
            else base.OnKeyDown(e);
        }

        /// <summary>Left empty because OnPaint covers the whole client area.</summary>
        protected override void OnPaintBackground(PaintEventArgs e) { }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle all = ClientRectangle;
            // The scene, or a dark gradient when there is none, is then dimmed by a translucent
            // layer under both board and HUD.
            if (_bg != null) CreditsForm.DrawCover(g, _bg, all);
            else
                using (LinearGradientBrush lg = new LinearGradientBrush(all,
                    Color.FromArgb(34, 28, 46), Color.FromArgb(8, 8, 12), 90f))
                    g.FillRectangle(lg, all);
            using (SolidBrush dim = new SolidBrush(Color.FromArgb(120, 8, 8, 14))) g.FillRectangle(dim, all);

            float d = Cell;
            // Only the board is shifted by the shake; ResetTransform below keeps the flash, HUD
            // and effects unshaken.
            g.TranslateTransform(_fx.ShakeX, _fx.ShakeY);
            using (SolidBrush slot = new SolidBrush(Color.FromArgb(60, 255, 255, 255)))
                for (int c = 0; c < _board.Config.Cols; c++)
                    for (int r = 0; r < _board.Config.Rows; r++) {
                        PointF p = Center(c, r);
                        Tile t = _board.Cells[c, r];
                        // Tier 0 marks an empty cell, drawn as a faint dot 0.6 cells wide.
                        if (t.Tier == 0) g.FillEllipse(slot, p.X - d * 0.3f, p.Y - d * 0.3f, d * 0.6f, d * 0.6f);
                        else DrawTile(g, t.Type, t.Tier, p, d);
                    }
            g.ResetTransform();
            // FlashAlpha is scaled to 0-255 here, so it must stay within 0 to 1, or FromArgb
            // throws.
            if (_fx.FlashAlpha > 0f)
                using (SolidBrush f = new SolidBrush(Color.FromArgb((int)(_fx.FlashAlpha * 255), Color.White)))
                    g.FillRectangle(f, all);

            // HUD: level, score, lifetime total, completions of the goal and the next tile.
            LevelConfig cfg = _board.Config;
            using (SolidBrush gold = new SolidBrush(Gold))
            using (SolidBrush ink = new SolidBrush(Ink)) {
                g.DrawString(cfg.Level > 0 ? "Level " + cfg.Level : "Endless", _big, gold, 14, 10);
                g.DrawString("Score " + _score.Current + "    Total " + _score.Total, _font, ink, 16, 42);
                g.DrawString("Completed " + _board.Completions + " / " + cfg.GoalCompletions, _font, ink, 16, 64);
                g.DrawString("Next", _font, gold, ClientSize.Width - 112, 48);
                // The preview always shows the next tile at tier 1 and a fixed 40 px cell.
                DrawTile(g, _board.Next, 1, new PointF(ClientSize.Width - 40, 58), 40);
                // Frames are counted on every paint, even when the counter is hidden; once a
                // second _fps takes the count and counting restarts.
                _frames++;
                if ((DateTime.Now - _fpsFrom).TotalSeconds >= 1) { _fps = _frames; _frames = 0; _fpsFrom = DateTime.Now; }
                if (GameSettings.Current.ShowFps)
                    using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Far })
                        g.DrawString(_fps + " FPS", _font, ink, new RectangleF(0, 8, ClientSize.Width - 10, 24), sf);
            }
            // Effects are drawn last, over the HUD, with the shake transform already reset.
            _fx.Draw(g);
        }

        /// <summary>The tile's coin, or where the art is missing a disc in its family's color with its tier.</summary>
        private void DrawTile(Graphics g, TileType type, int tier, PointF p, float d)
        {
            // The coin is 90% of the cell, leaving a gap between neighbours.
            int size = (int)(d * 0.9f);
            RectangleF r = new RectangleF(p.X - size / 2f, p.Y - size / 2f, size, size);
            // Coin gives null when the chosen set has no art, as with an empty set name, and then
            // the disc is drawn instead.
            Bitmap coin = Assets.Coin(type, tier, size);
            if (coin != null) { g.DrawImage(coin, r); return; }
            using (SolidBrush b = new SolidBrush(Assets.FamilyColor(type))) g.FillEllipse(b, r);
            using (Pen edge = new Pen(Color.FromArgb(170, 0, 0, 0), 2f)) g.DrawEllipse(edge, r);
            // The tier number is centred in the fallback disc.
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(tier.ToString(), _font, Brushes.Black, r, sf);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer stops first, so no tick repaints a form whose fonts are being disposed.
            _timer.Stop();
            _timer.Dispose();
            // Closing by Esc or the window before the end stores the board so Continue can resume
            // it.
            if (!_ended) SaveProgress();
            _font.Dispose(); _big.Dispose();
            base.OnFormClosed(e);
        }
    }
}
