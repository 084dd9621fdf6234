/*
 * Shows a borderless modal dialog with Gameplay, Audio and Visuals tabs, filled from the
 * GameSettings passed in. The controls are created in field initializers, which run before the
 * constructor body, so the Build methods can configure them and the constructor can wire them up
 * afterwards. Music, sound effects, volume and coin set take effect live through Sound and Assets
 * while the user edits. OnSave checks the color count, builds a new GameSettings, writes it, makes
 * it current, applies it and closes with OK. Every other way of closing reaches OnFormClosing
 * without OK, which calls RevertLive to restore the original audio and coin set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace HauntedMatch
{
    // Modal settings dialog, themed like the game (charcoal + gold controls).
    public class SettingsForm : Form
    {
        /// <summary>
        /// The settings as they were when the dialog opened, used to undo live previews and to
        /// detect a quality change.
        /// </summary>
        private readonly GameSettings _orig;
        /// <summary>
        /// Starts as the object passed in, so a cancelled dialog hands back the original; OnSave
        /// replaces it with the new object.
        /// </summary>
        public GameSettings Result { get; private set; }
        private TabControl _tabs;
        /// <summary>
        /// True when the Gameplay tab must be read-only; see LockGameplayIfNeeded.
        /// </summary>
        private readonly bool _lockGameplay;

        // Scene pages: each tab draws the settings background cover-cropped to the
        // page, under a dark tint.
        private class ScenePage : TabPage
        {
            /// <summary>
            /// DoubleBuffered keeps the full-page image redraw from flickering.
            /// </summary>
            public ScenePage(string text) : base(text) { DoubleBuffered = true; BackColor = Color.FromArgb(18, 17, 23); }
            protected override void OnPaintBackground(PaintEventArgs e)
            {
                Rectangle r = ClientRectangle;
                Bitmap img = Assets.SettingsBg();
                if (img != null && r.Width > 0 && r.Height > 0) {
                    // Cover crop: center-crop the source to the page's aspect ratio,
                    // so only the overflow gets cut off.
                    float srcA = (float)img.Width / img.Height, dstA = (float)r.Width / r.Height;
                    int sw, sh, sx, sy;
                    // Source wider than the page keeps the full height and trims the sides, e.g. a
                    // 1600x900 image on a 444x270 page takes a 1480-pixel-wide strip starting at x
                    // = 60.
                    if (srcA > dstA) { sh = img.Height; sw = (int)Math.Round(img.Height * dstA); sx = (img.Width - sw) / 2; sy = 0; }
                    else { sw = img.Width; sh = (int)Math.Round(img.Width / dstA); sx = 0; sy = (img.Height - sh) / 2; }
                    // Scales the cropped region to fill the page exactly.
                    e.Graphics.DrawImage(img, r, new Rectangle(sx, sy, sw, sh), GraphicsUnit.Pixel);
                    // This tint (alpha 150) is darker than the form's own (alpha 125), so text on
                    // the pages stays readable over the art.
                    using (SolidBrush dim = new SolidBrush(Color.FromArgb(150, 12, 12, 18))) e.Graphics.FillRectangle(dim, r);
                } else using (SolidBrush d = new SolidBrush(Color.FromArgb(18, 17, 23))) e.Graphics.FillRectangle(d, r);
            }
        }

        public SettingsForm(GameSettings current, bool lockGameplay = false)
        {
            _lockGameplay = lockGameplay;
            // Result and _orig start as the same object.
            Result = current;
            _orig = current;
            Text = "Game Settings";
            FormBorderStyle = FormBorderStyle.None;
            WindowDrag.Enable(this);
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(476, 416);
            BackColor = Color.FromArgb(16, 15, 20);
            ForeColor = Ink;
            Font = new Font("Segoe UI", 10f);
            // Lets the form see key presses before the focused control does.
            KeyPreview = true;

            Label title = new Label();
            title.Text = "GAME  SETTINGS";
            title.Font = new Font("Segoe UI", 15f, FontStyle.Bold);
            title.ForeColor = Gold;
            title.AutoSize = true;
            title.BackColor = Color.Transparent;
            title.Location = new Point(20, 12);
            Controls.Add(title);

            _tabs = new TabControl();
            _tabs.Location = new Point(12, 48);
            _tabs.Size = new Size(452, 304);
            _tabs.SizeMode = TabSizeMode.Fixed;
            _tabs.ItemSize = new Size(149, 30);
            _tabs.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
            // Owner-draw hands all tab-header painting to OnDrawTab.
            _tabs.DrawMode = TabDrawMode.OwnerDrawFixed;
            _tabs.DrawItem += OnDrawTab;
            ScenePage pageGame = new ScenePage("Gameplay");
            ScenePage pageAudio = new ScenePage("Audio");
            ScenePage pageVisual = new ScenePage("Visuals");
            _tabs.TabPages.Add(pageGame);
            _tabs.TabPages.Add(pageAudio);
            _tabs.TabPages.Add(pageVisual);
            Controls.Add(_tabs);
            // The Build methods run after the pages are added, and each gives its controls the
            // current values.
            BuildGameplay(pageGame, current);
            BuildAudio(pageAudio, current);
            BuildVisuals(pageVisual, current);

            Button save = MakeButton("Save", new Point(96, 360), Gold, Color.FromArgb(28, 24, 14));
            save.Click += OnSave;
            Controls.Add(save);
            Button cancel = MakeButton("Cancel", new Point(266, 360), Color.FromArgb(80, 86, 110), Panel);
            // Setting Cancel and then closing leads OnFormClosing to undo the live previews.
            cancel.Click += delegate(object s, EventArgs e) { DialogResult = DialogResult.Cancel; Close(); };
            Controls.Add(cancel);

            // Credits - so the art, music and sound sources can be credited without
            // cluttering the game window itself.
            LinkLabel about = new LinkLabel();
            about.Text = "About";
            about.AutoSize = true;
            about.Font = new Font("Segoe UI", 9.5f);
            about.LinkColor = Color.FromArgb(150, 158, 184);
            about.ActiveLinkColor = Gold;
            about.VisitedLinkColor = Color.FromArgb(150, 158, 184);
            about.LinkBehavior = LinkBehavior.HoverUnderline;
            about.BackColor = Color.Transparent;
            about.Location = new Point(418, 394);
            // Opens the credits as a modal child of this dialog and disposes it when closed.
            about.LinkClicked += delegate { using (CreditsForm c = new CreditsForm()) c.ShowDialog(this); };
            Controls.Add(about);

            // Take effect as you preview each setting, before saving.
            _music.SelectedIndexChanged += delegate {
                // A new selection plays only while the Music checkbox is ticked.
                if (_musicOn.Checked) Sound.PreviewTrack(_music.SelectedIndex);
            };
            _musicOn.CheckedChanged += delegate { Sound.SetMusicOnLive(_musicOn.Checked, _music.SelectedIndex); };
            _sfxOn.CheckedChanged += delegate {
                Sound.SetSfxOnLive(_sfxOn.Checked);
                // Plays one effect as a sample when effects are switched back on.
                if (_sfxOn.Checked) Sound.Drop();
            };
            _coinset.SelectedIndexChanged += delegate {
                // A throwaway GameSettings reuses CoinSetFolder's index-to-folder lookup for the
                // chosen entry.
                Assets.UseCoinSet(new GameSettings { CoinSet = _coinset.SelectedIndex }.CoinSetFolder());
            };

            // Escape acts as Cancel and Enter acts as Save.
            CancelButton = cancel;
            AcceptButton = save;
            // Make the tab pages' labels/checkboxes transparent so the scene shows.
            foreach (TabPage pg in _tabs.TabPages)
                foreach (Control c in pg.Controls)
                    if (c is Label || c is CheckBox) c.BackColor = Color.Transparent;
        }

        private void BuildGameplay(TabPage p, GameSettings current)
        {
            // colors in play, two columns of checkboxes
            Label colorsLabel = new Label();
            colorsLabel.Text = "Colors in play (pick 3-6):";
            colorsLabel.ForeColor = Gold;
            colorsLabel.AutoSize = true;
            colorsLabel.Location = new Point(14, 14);
            p.Controls.Add(colorsLabel);
            // Position i in Names labels TileType i. Boxes go in two columns of three, e.g. i = 5
            // sits at column 1, row 2, that is (226, 122).
            for (int i = 0; i < 6; i++) {
                CheckBox cb = new CheckBox();
                cb.Text = "   " + Names[i];
                cb.ForeColor = Assets.FamilyColor((TileType)i);
                cb.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
                cb.AutoSize = true;
                cb.Location = new Point(26 + (i % 2) * 200, 46 + (i / 2) * 38);
                cb.Checked = current.ActiveTypes.Contains((TileType)i);
                _colorChecks[i] = cb;
                p.Controls.Add(cb);
            }

            // complete level (clamped to the spinner's range)
            Label levelLabel = new Label();
            levelLabel.Text = "Complete a tile at level:";
            levelLabel.ForeColor = Gold;
            levelLabel.AutoSize = true;
            levelLabel.Location = new Point(14, 172);
            p.Controls.Add(levelLabel);
            // Minimum and Maximum are set before Value because NumericUpDown throws if Value lies
            // outside its range; the clamp keeps stored values outside 2-6 from throwing.
            _level.Minimum = 2; _level.Maximum = 6;
            _level.Value = Math.Min(6, Math.Max(2, current.CompleteLevel));
            _level.Location = new Point(252, 168);
            _level.Width = 110;
            _level.BackColor = Panel; _level.ForeColor = Ink;
            _level.Font = new Font("Segoe UI", 12f, FontStyle.Bold);
            p.Controls.Add(_level);
            Label levelHint = new Label();
            levelHint.Text = "(tiles merge up to this level, then clear and count)";
            levelHint.ForeColor = Color.FromArgb(150, 158, 184);
            levelHint.Font = new Font("Segoe UI", 8f);
            levelHint.AutoSize = true;
            levelHint.Location = new Point(16, 200);
            p.Controls.Add(levelHint);

            // goal
            Label goalLabel = new Label();
            goalLabel.Text = "Tiles to complete to win:";
            goalLabel.ForeColor = Gold;
            goalLabel.AutoSize = true;
            goalLabel.Location = new Point(14, 230);
            p.Controls.Add(goalLabel);
            _goal.Minimum = 3; _goal.Maximum = 60;
            // Same clamping, for a 3-60 range.
            _goal.Value = Math.Min(60, Math.Max(3, current.GoalCompletions));
            _goal.Location = new Point(252, 226);
            _goal.Width = 110;
            _goal.BackColor = Panel; _goal.ForeColor = Ink;
            _goal.Font = new Font("Segoe UI", 12f, FontStyle.Bold);
            p.Controls.Add(_goal);

            // Runs last so every control built above is disabled.
            LockGameplayIfNeeded(p);
        }

        // When opened from story mode, the rules can't be changed mid-story.
        private void LockGameplayIfNeeded(TabPage p)
        {
            if (!_lockGameplay) return;
            // Disabled controls still hold the values loaded from current, so OnSave writes those
            // rules back unchanged.
            foreach (Control c in p.Controls) c.Enabled = false;
            Label note = new Label();
            note.Text = "SET IN STONE DURING STORY MODE";
            note.AutoSize = true;
            note.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            note.ForeColor = Color.FromArgb(255, 214, 100);
            note.BackColor = Color.Transparent;
            // The note overlaps the colors heading, and BringToFront draws it on top; being added
            // after the disabling loop, it stays enabled.
            note.Location = new Point(10, 6);
            p.Controls.Add(note);
            note.BringToFront();
        }

        private void BuildAudio(TabPage p, GameSettings current)
        {
            Label musicLabel = new Label();
            musicLabel.Text = "Music:";
            musicLabel.ForeColor = Gold;
            musicLabel.AutoSize = true;
            musicLabel.Location = new Point(14, 20);
            p.Controls.Add(musicLabel);
            _music.DropDownStyle = ComboBoxStyle.DropDownList;
            _music.Location = new Point(108, 16);
            _music.Width = 322;
            _music.BackColor = Panel; _music.ForeColor = Ink;
            _music.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
            _music.Items.AddRange(GameSettings.MusicNames);
            // With IntegralHeight off, the list can be sized to show all tracks without scrolling.
            _music.MaxDropDownItems = GameSettings.MusicNames.Length;  // show every song, no in-list scroll
            _music.IntegralHeight = false;                            // don't clip the last rows
            // The stored index is clamped into the list, so a bad value selects the first or last
            // track instead of throwing.
            _music.SelectedIndex = Math.Min(GameSettings.MusicNames.Length - 1, Math.Max(0, current.MusicTrack));
            p.Controls.Add(_music);

            _musicOn.Text = "  Music on";
            _musicOn.ForeColor = Ink;
            _musicOn.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
            _musicOn.AutoSize = true;
            _musicOn.Checked = current.MusicOn;
            _musicOn.Location = new Point(16, 62);
            p.Controls.Add(_musicOn);
            _sfxOn.Text = "  Sound effects on";
            _sfxOn.ForeColor = Ink;
            _sfxOn.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
            _sfxOn.AutoSize = true;
            _sfxOn.Checked = current.SfxOn;
            _sfxOn.Location = new Point(214, 62);
            p.Controls.Add(_sfxOn);

            Label volumeLabel = new Label();
            volumeLabel.Text = "Volume:";
            volumeLabel.ForeColor = Gold;
            volumeLabel.AutoSize = true;
            volumeLabel.Location = new Point(14, 110);
            p.Controls.Add(volumeLabel);
            _volume.Minimum = 0; _volume.Maximum = 100;
            _volume.TickFrequency = 10; _volume.LargeChange = 10; _volume.SmallChange = 5;
            _volume.Value = Math.Max(0, Math.Min(100, current.Volume));
            _volume.Location = new Point(100, 102);
            _volume.Width = 286;
            _volume.BackColor = Color.FromArgb(16, 15, 20);
            // Scroll fires on user drags and keys, updating both the percent label and the live
            // volume.
            _volume.Scroll += delegate {
                _volPct.Text = _volume.Value + "%";
                Sound.SetVolumeLive(_volume.Value);
            };
            p.Controls.Add(_volume);
            // Sets the label's starting text, since the Scroll handler runs only on user changes.
            _volPct.Text = _volume.Value + "%";
            _volPct.ForeColor = Gold;
            _volPct.Font = new Font("Segoe UI", 12f, FontStyle.Bold);
            _volPct.AutoSize = true;
            _volPct.Location = new Point(394, 110);
            p.Controls.Add(_volPct);
        }

        private void BuildVisuals(TabPage p, GameSettings current)
        {
            Label coinSetLabel = new Label();
            coinSetLabel.Text = "Coin set:";
            coinSetLabel.ForeColor = Gold;
            coinSetLabel.AutoSize = true;
            coinSetLabel.Location = new Point(14, 20);
            p.Controls.Add(coinSetLabel);
            _coinset.DropDownStyle = ComboBoxStyle.DropDownList;
            _coinset.Location = new Point(108, 16);
            _coinset.Width = 322;
            _coinset.BackColor = Panel; _coinset.ForeColor = Ink;
            _coinset.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
            _coinset.Items.AddRange(GameSettings.CoinSetNames);
            // Clamped the same way as the music index.
            _coinset.SelectedIndex = Math.Min(GameSettings.CoinSetNames.Length - 1, Math.Max(0, current.CoinSet));
            p.Controls.Add(_coinset);

            Label qualityLabel = new Label();
            qualityLabel.Text = "Graphics quality:";
            qualityLabel.ForeColor = Gold;
            qualityLabel.AutoSize = true;
            qualityLabel.Location = new Point(14, 64);
            p.Controls.Add(qualityLabel);
            _quality.DropDownStyle = ComboBoxStyle.DropDownList;
            _quality.Location = new Point(164, 60);
            _quality.Width = 266;
            _quality.BackColor = Panel; _quality.ForeColor = Ink;
            _quality.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
            _quality.Items.AddRange(GameSettings.QualityNames);
            // QualityNames order matches the stored 0-2 quality values.
            _quality.SelectedIndex = Math.Min(GameSettings.QualityNames.Length - 1, Math.Max(0, current.Quality));
            p.Controls.Add(_quality);

            _showFps.Text = "  Show FPS counter (upper-right)";
            _showFps.ForeColor = Ink;
            _showFps.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
            _showFps.AutoSize = true;
            _showFps.Checked = current.ShowFps;
            _showFps.Location = new Point(16, 108);
            p.Controls.Add(_showFps);
        }

        private static readonly Color Gold = Color.FromArgb(255, 205, 92);
        private static readonly Color Ink = Color.FromArgb(232, 236, 248);
        private static readonly Color Panel = Color.FromArgb(24, 22, 30);
        private static readonly string[] Names = { "Ghost", "Pumpkin", "Bat", "Slime", "Skull", "Flame" };

        /// <summary>
        /// Indexed by tile type 0-5, in the same order as Names.
        /// </summary>
        private readonly CheckBox[] _colorChecks = new CheckBox[6];
        private readonly NumericUpDown _level = new NumericUpDown();
        private readonly NumericUpDown _goal = new NumericUpDown();
        private readonly ComboBox _music = new ComboBox();
        private readonly ComboBox _coinset = new ComboBox();
        private readonly ComboBox _quality = new ComboBox();
        private readonly CheckBox _showFps = new CheckBox();
        private readonly CheckBox _musicOn = new CheckBox();
        private readonly CheckBox _sfxOn = new CheckBox();
        private readonly TrackBar _volume = new TrackBar();
        private readonly Label _volPct = new Label();

        // Custom-drawn tabs matching the gold theme (gold label on the current tab).
        private void OnDrawTab(object sender, DrawItemEventArgs e)
        {
            Rectangle r = e.Bounds;
            // Only the selected tab gets the lighter fill, gold text and gold underline.
            bool sel = e.Index == _tabs.SelectedIndex;
            using (SolidBrush b = new SolidBrush(sel ? Color.FromArgb(44, 40, 54) : Color.FromArgb(20, 19, 26)))
                e.Graphics.FillRectangle(b, r);
            using (StringFormat sf = new StringFormat())
            {
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                using (SolidBrush tb = new SolidBrush(sel ? Gold : Ink))
                    e.Graphics.DrawString(_tabs.TabPages[e.Index].Text, _tabs.Font, tb, r, sf);
            }
            if (sel)
                using (Pen p = new Pen(Gold, 2.5f))
                    e.Graphics.DrawLine(p, r.Left + 3, r.Bottom - 2, r.Right - 3, r.Bottom - 2);
        }

        private Button MakeButton(string text, Point loc, Color border, Color back)
        {
            return new Button
            {
                Text = text, Location = loc, Size = new Size(110, 44),
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderColor = border, BorderSize = 2 },
                BackColor = back, ForeColor = Ink,
                Font = new Font("Segoe UI", 11f, FontStyle.Bold)
            };
        }

        private void OnSave(object sender, EventArgs e)
        {
            List<TileType> types = new List<TileType>();
            for (int i = 0; i < 6; i++) if (_colorChecks[i].Checked) types.Add((TileType)i);
            // Below three colors the dialog stays open on the Gameplay tab and nothing is saved or
            // applied.
            if (types.Count < 3)
            {
                _tabs.SelectedIndex = 0;
                MessageBox.Show(this, "Pick at least 3 colors so tiles can merge.", "Game Settings", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Rows and Cols have no control in this dialog, so s keeps its field defaults for
            // them.
            GameSettings s = new GameSettings();
            s.ActiveTypes = types;
            s.CompleteLevel = (int)_level.Value;
            s.GoalCompletions = (int)_goal.Value;
            s.MusicTrack = _music.SelectedIndex;
            s.CoinSet = _coinset.SelectedIndex;
            s.MusicOn = _musicOn.Checked;
            s.SfxOn = _sfxOn.Checked;
            s.Volume = _volume.Value;
            s.Quality = _quality.SelectedIndex;
            s.ShowFps = _showFps.Checked;
            // The file is written and Current replaced before assets and audio are updated.
            s.Save();
            GameSettings.SetCurrent(s);
            // Quality-dependent caches are reset only when the level actually changed.
            if (s.Quality != _orig.Quality) Assets.ResetQualityCaches();
            Assets.UseCoinSet(s.CoinSetFolder());
            Sound.ApplyAudioSettings();
            Result = s;
            // With OK set before Close, OnFormClosing skips RevertLive and the new settings stay
            // applied.
            DialogResult = DialogResult.OK;
            Close();
        }

        // Closing without saving undoes the live previews.
        private void RevertLive()
        {
            // Restores every setting previewed live; quality is never previewed, so it needs no
            // undo.
            Sound.SetVolumeLive(_orig.Volume);
            Sound.SetSfxOnLive(_orig.SfxOn);
            Sound.SetMusicOnLive(_orig.MusicOn, _orig.MusicTrack);
            Assets.UseCoinSet(_orig.CoinSetFolder());
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            Bitmap bg = Assets.SettingsBg();
            if (bg != null)
            {
                // Centers the image horizontally at the top; an image wider than the client area
                // gets a negative x and loses equal amounts on both sides.
                int x = (ClientSize.Width - bg.Width) / 2;
                e.Graphics.DrawImageUnscaled(bg, x, 0);
                using (SolidBrush dim = new SolidBrush(Color.FromArgb(125, 12, 12, 18)))
                    e.Graphics.FillRectangle(dim, ClientRectangle);
            }
        }
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Any close other than a successful save, such as Cancel, Escape or the system close
            // command, undoes the previews.
            if (DialogResult != DialogResult.OK) RevertLive();
            base.OnFormClosing(e);
        }
    }
}
