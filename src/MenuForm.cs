/*
 * Shows the borderless main menu: five glow buttons laid over the menu art. Arcade, Endless and
 * Continue hide the menu while a modal screen runs, then show it again. After each of these,
 * RefreshContinue rereads saved progress, so Continue is enabled only while a saved board exists.
 * Settings are loaded at construction and replaced after the settings dialog returns OK or another
 * screen closes. Audio settings are applied at startup and after the settings dialog, and
 * Sound.Shutdown runs when the menu closes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace HauntedMatch
{
    /// <summary>Main menu: custom-drawn glow buttons over the supplied menu art.</summary>
    public class MenuForm : Form
    {
        private const float S = 0.5625f; // menu art is 832x1232 -> scale to 468x693
        private GameSettings _settings;
        /// <summary>
        /// Kept as a field so RefreshContinue can enable or disable it after each screen.
        /// </summary>
        private GlowButton _continueBtn;

        public MenuForm()
        {
            Text = "Haunted Match";
            ShowInTaskbar = true;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(468, 693);
            WindowDrag.Enable(this);
            BackColor = Color.FromArgb(16, 15, 20);
            DoubleBuffered = true;
            KeyPreview = true;

            // If no menu art is returned, the flat BackColor shows behind the buttons.
            Bitmap menu = Assets.Menu();
            if (menu != null)
            {
                BackgroundImage = menu;
                BackgroundImageLayout = ImageLayout.Stretch;
            }

            _settings = GameSettings.Load();

            // art y: 444 + slot*134; buttons at art x 194..629, 106px tall
            GlowButton arcade = MakeButton("Arcade Mode", 0, Color.FromArgb(236, 140, 72));
            arcade.Click += OnArcade;
            Controls.Add(arcade);
            GlowButton endless = MakeButton("Endless Mode", 1, Color.FromArgb(240, 202, 92));
            endless.Click += OnNewGame;
            Controls.Add(endless);
            _continueBtn = MakeButton("Continue", 2, Color.FromArgb(110, 208, 112));
            _continueBtn.Click += OnContinue;
            Controls.Add(_continueBtn);
            GlowButton gs = MakeButton("Game Settings", 3, Color.FromArgb(116, 178, 240));
            gs.Click += OnSettings;
            Controls.Add(gs);
            GlowButton quit = MakeButton("Quit", 4, Color.FromArgb(206, 120, 236));
            quit.Click += delegate { Close(); };
            Controls.Add(quit);

            RefreshContinue();
            Sound.ApplyAudioSettings();
        }

        /// <summary>
        /// Maps an art-space slot to client pixels via S, widening the box by one pixel on every
        /// side. For slot 0: x = round(109.125) − 1 = 108, y = round(249.75) − 1 = 249, w = 245 + 2
        /// = 247, h = 60 + 2 = 62.
        /// </summary>
        private GlowButton MakeButton(string text, int slot, Color glow)
        {
            int x = (int)Math.Round(194 * S) - 1;
            int w = (int)Math.Round(435 * S) + 2;
            int h = (int)Math.Round(106 * S) + 2;
            int y = (int)Math.Round((444 + slot * 134) * S) - 1;
            GlowButton b = new GlowButton(text, glow);
            b.SetBounds(x, y, w, h);
            return b;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Sound.Shutdown();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// KeyPreview lets Esc close the menu even while a button has focus; other keys pass on to
        /// the base handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) Close();
            else base.OnKeyDown(e);
        }

        /// <summary>
        /// Progress is reloaded from storage on every call instead of being cached, since the
        /// screens launched from here may change it.
        /// </summary>
        private void RefreshContinue()
        {
            GameProgress prog = GameProgress.Load();
            _continueBtn.Enabled = prog.HasSavedBoard;
            // A game's Settings button may have saved new settings.
            _settings = GameSettings.Current;
        }

        private void OnArcade(object sender, EventArgs e)
        {
            Hide();
            using (WorldMapForm wm = new WorldMapForm()) { wm.ShowDialog(this); }
            Show();
            RefreshContinue();
        }

        /// <summary>
        /// Clears and saves the saved-board flag before building a fresh config from the current
        /// settings. Continue stays disabled afterwards unless the new game saves a board again.
        /// </summary>
        private void OnNewGame(object sender, EventArgs e)
        {
            GameProgress prog = GameProgress.Load();
            prog.HasSavedBoard = false;
            prog.Save();
            LevelConfig cfg = _settings.ToLevelConfig();
            Hide();
            using (GameForm gf = new GameForm(cfg, false)) { gf.ShowDialog(this); }
            Show();
            RefreshContinue();
        }

        /// <summary>
        /// Passes no config and true, unlike the new-game path.
        /// </summary>
        private void OnContinue(object sender, EventArgs e)
        {
            Hide();
            using (GameForm gf = new GameForm(null, true)) { gf.ShowDialog(this); }
            Show();
            RefreshContinue();
        }

        /// <summary>
        /// _settings changes only when the dialog returns OK. Audio settings are reapplied in
        /// either case.
        /// </summary>
        private void OnSettings(object sender, EventArgs e)
        {
            using (SettingsForm sf = new SettingsForm(_settings, false))
            {
                if (sf.ShowDialog(this) == DialogResult.OK)
                    _settings = sf.Result;
            }
            // Takes the keyboard back from the closed dialog, so Esc still closes the menu.
            Focus();
            Sound.ApplyAudioSettings();
        }

        /// <summary>Glowing rounded panel with centered label.</summary>
        private sealed class GlowButton : Control
        {
            /// <summary>
            /// Accent color for the glow, top strip and outline; replaced by grey in OnPaint when
            /// disabled.
            /// </summary>
            private readonly Color _c;
            /// <summary>
            /// Hover and pressed flags; each change calls Invalidate so OnPaint redraws the
            /// matching state.
            /// </summary>
            private bool _hover, _down;

            public GlowButton(string text, Color color)
            {
                _c = color;
                Text = text;
                SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                    ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                Font = new Font("Segoe UI", 15.5f, FontStyle.Bold);
                Cursor = Cursors.Hand;
                TabStop = true;
            }

            protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
            /// <summary>
            /// Leaving also clears _down, so a press dragged off the button does not stay drawn as
            /// pressed.
            /// </summary>
            protected override void OnMouseLeave(EventArgs e) { _hover = false; _down = false; Invalidate(); base.OnMouseLeave(e); }
            protected override void OnMouseDown(MouseEventArgs e)
            {
                // Only the left button shows the pressed dimming.
                if (e.Button == MouseButtons.Left) { _down = true; Invalidate(); }
                base.OnMouseDown(e);
            }
            protected override void OnMouseUp(MouseEventArgs e) { _down = false; Invalidate(); base.OnMouseUp(e); }
            /// <summary>
            /// Repaints because the disabled look (grey accent, no glow outline, grey text) differs
            /// from the enabled one.
            /// </summary>
            protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

            /// <summary>
            /// Layers are painted back to front: dark gradient base, top-half gloss, hover wash,
            /// press dimming, accent strip, glow outline, crisp edge, then shadowed text.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                int w = Width, h = Height;
                Rectangle r = new Rectangle(0, 0, w, h);
                bool en = Enabled;
                // Disabled buttons use a fixed grey in place of the accent color for the strip and
                // edge.
                Color ac = en ? _c : Color.FromArgb(120, 124, 140);

                // Fill panel, explicit alpha 255
                using (LinearGradientBrush fb = new LinearGradientBrush(
                    new Rectangle(0, 0, w, h + 1),
                    Color.FromArgb(255, 40, 38, 48), Color.FromArgb(255, 17, 16, 23), 90f))
                    g.FillRectangle(fb, r);
                // A faint white gloss over the top half, fading to clear at mid-height.
                using (LinearGradientBrush gl = new LinearGradientBrush(
                    new Rectangle(0, 0, w, h / 2 + 1),
                    Color.FromArgb(30, 255, 255, 255), Color.FromArgb(0, 255, 255, 255), 90f))
                    g.FillRectangle(gl, new Rectangle(0, 0, w, h / 2));

                // Active glow wash
                if (en && _hover)
                    using (SolidBrush wash = new SolidBrush(Color.FromArgb(34, _c)))
                        g.FillRectangle(wash, r);
                // Pressed state darkens everything drawn so far, including the hover wash.
                if (en && _down)
                    using (SolidBrush dim = new SolidBrush(Color.FromArgb(70, 0, 0, 0)))
                        g.FillRectangle(dim, r);

                // Top glow strip
                using (LinearGradientBrush tb = new LinearGradientBrush(
                    new Rectangle(0, 0, w, 16),
                    Color.FromArgb(en ? (_hover ? 180 : 130) : 60, ac), Color.FromArgb(0, ac), 90f))
                    g.FillRectangle(tb, new Rectangle(3, 2, w - 6, 13));

                // Glow outline
                if (en)
                    using (Pen glow = new Pen(Color.FromArgb(_hover ? 110 : 70, _c), 4.0f))
                        g.DrawRectangle(glow, new Rectangle(3, 3, w - 7, h - 7));
                // Edge alpha is 255 on hover, 225 at rest and 130 when disabled.
                using (Pen edge = new Pen(Color.FromArgb(en ? (_hover ? 255 : 225) : 130, ac), 2.2f))
                    g.DrawRectangle(edge, new Rectangle(1, 1, w - 3, h - 3));

                // NoPrefix keeps an ampersand in a label from being read as a mnemonic marker.
                TextFormatFlags fl = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter |
                    TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;
                // Shadow copy drawn first in a rectangle shifted 1 px right and 3 px down, then
                // the label is drawn centered in the full bounds.
                TextRenderer.DrawText(g, Text, Font, new Rectangle(1, 3, w, h),
                    Color.FromArgb(200, 0, 0, 0), fl);
                Color tc = en ? Color.White : Color.FromArgb(150, 154, 168);
                TextRenderer.DrawText(g, Text, Font, r, tc, fl);
            }
        }
    }
}
