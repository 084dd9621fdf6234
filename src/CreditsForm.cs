/*
 * Shows a borderless credits window that scrolls a fixed list of text rows upward over a
 * background scene. It closes itself two seconds after the last row has left the top, or at once
 * on any key or mouse press. BuildRows fills the list once in the constructor, and OnShown sums
 * the row heights and starts a 16 ms timer. Each tick derives the scroll offset from elapsed
 * wall-clock time and repaints. OnPaint walks the rows top to bottom, stacking fixed per-kind
 * heights, so the layout needs no text measurement.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace HauntedMatch
{
    /// <summary>
    /// Rolling end-credits screen: the credits scroll up over a random level scene.
    /// Any key or click closes it.
    /// </summary>
    public class CreditsForm : Form
    {
        /// <summary>
        /// One credits line: its text and the kind that alone picks its font, color and slot
        /// height.
        /// </summary>
        private struct Row
        {
            public string Text;
            public RowKind Kind;
            public Row(string t, RowKind k) { Text = t; Kind = k; }
        }

        /// <summary>
        /// Gap and BigGap rows are never drawn; they only contribute vertical space through
        /// HeightFor.
        /// </summary>
        private enum RowKind { Title, Head, Sub, Name, Line, Small, Gap, BigGap }

        /// <summary>
        /// List order is draw order, top to bottom.
        /// </summary>
        private readonly List<Row> _rows = new List<Row>();
        private Bitmap _bg;
        private float _scroll;           // px already scrolled
        private const float ScrollSpeed = 95f;   // px / sec
        /// <summary>
        /// Sum of every row's HeightFor value, computed in OnShown.
        /// </summary>
        private int _contentH;
        /// <summary>
        /// Scroll distance at which the last row's bottom reaches y = 0. Content starts just below
        /// the window, so it must travel the window height plus its own height: 1232 + 1468 = 2700
        /// px, about 28 seconds at 95 px/s for the unscaled window.
        /// </summary>
        private int _maxScroll;
        private bool _done;
        /// <summary>
        /// Wall-clock moment scrolling began; each tick measures the scroll from it.
        /// </summary>
        private DateTime _start;
        /// <summary>
        /// Set when the scroll is clamped at its end; starts the two-second hold before closing.
        /// </summary>
        private DateTime _doneAt;

        /// <summary>
        /// The form owns these fonts and the timer and disposes them in OnFormClosed.
        /// </summary>
        private readonly Font _fTitle = new Font("Segoe UI", 34f, FontStyle.Bold);
        private readonly Font _fHead = new Font("Segoe UI", 21f, FontStyle.Bold);
        private readonly Font _fSub = new Font("Segoe UI", 15f, FontStyle.Bold);
        private readonly Font _fName = new Font("Segoe UI", 19f, FontStyle.Bold);
        private readonly Font _fLine = new Font("Segoe UI", 14f, FontStyle.Regular);
        private readonly Font _fSmall = new Font("Segoe UI", 11.5f, FontStyle.Regular);
        private readonly Font _fHint = new Font("Segoe UI", 9f, FontStyle.Regular);
        private readonly Timer _timer = new Timer();

        private static readonly Color Gold = Color.FromArgb(255, 205, 92);
        private static readonly Color Cream = Color.FromArgb(244, 240, 230);
        private static readonly Color Soft = Color.FromArgb(214, 220, 234);
        private static readonly Color Faint = Color.FromArgb(168, 176, 198);

        public CreditsForm()
        {
            Random rnd = new Random();
            // Picks a scene index of 0, 1 or 2 and a second argument of 1 to 998. If the call
            // throws, _bg stays null and OnPaint falls back to a dark gradient.
            try { _bg = Assets.LevelBg(rnd.Next(3), rnd.Next(1, 999)); }
            catch { _bg = null; }

            // Base size is 832x1232. If that is taller than the work area minus 60 px, both sides
            // shrink by the same factor. For example, a 1040 px work area gives maxH 980, s ≈
            // 0.795, w = 662.
            int w = 832, h = 1232;
            int maxH = Screen.PrimaryScreen.WorkingArea.Height - 60;
            if (h > maxH)
            {
                float s = (float)maxH / h;
                w = (int)Math.Round(w * s);
                h = maxH;
            }
            Text = "Haunted Match - Credits";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(w, h);
            BackColor = Color.FromArgb(8, 8, 12);
            ShowInTaskbar = true;
            // With KeyPreview on, the form's OnKeyDown receives every key press, so any key closes
            // the window.
            KeyPreview = true;
            DoubleBuffered = true;
            // Together with the empty OnPaintBackground, this makes every frame paint into one
            // buffer without an erase pass.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);

            BuildRows();

            // Roughly 60 repaints per second; the timer is only started in OnShown.
            _timer.Interval = 16;
            _timer.Tick += OnTick;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Measuring and starting the clock here, rather than in the constructor, makes the
            // first row enter from the bottom edge when the window actually appears.
            _contentH = MeasureContent();
            _maxScroll = ClientSize.Height + _contentH;
            _scroll = 0f;
            _start = DateTime.Now;
            _timer.Start();
        }

        private void Add(string t, RowKind k) { _rows.Add(new Row(t, k)); }

        /// <summary>
        /// Row kinds fix all spacing, so adding or reordering credits here needs no other change;
        /// gap rows carry empty text.
        /// </summary>
        private void BuildRows()
        {
            Add("HAUNTED  MATCH", RowKind.Title);
            Add("a hex match-and-merge puzzle", RowKind.Small);
            Add("", RowKind.BigGap);

            Add("CREATED BY", RowKind.Head);
            Add("Jordan Vale", RowKind.Name);
            Add("", RowKind.BigGap);

            Add("MUSIC", RowKind.Head);
            Add("", RowKind.Gap);
            Add("Kevin MacLeod   -   incompetech.com", RowKind.Sub);
            Add("Licensed under Creative Commons Attribution 4.0", RowKind.Small);
            Add("", RowKind.Gap);
            Add("Spellbound", RowKind.Line);
            Add("Classic Horror", RowKind.Line);
            Add("Apprehension", RowKind.Line);
            Add("Ghost Story", RowKind.Line);
            Add("", RowKind.BigGap);

            Add("Eric Matyas   -   soundimage.org", RowKind.Sub);
            Add("Licensed under Creative Commons Attribution 4.0", RowKind.Small);
            Add("", RowKind.Gap);
            Add("Digital Clouds", RowKind.Line);
            Add("Imaginary Places", RowKind.Line);
            Add("Kingdom Quest", RowKind.Line);
            Add("Of Far Away Places", RowKind.Line);
            Add("RPG Map", RowKind.Line);
            Add("The Ghosties' Night Out", RowKind.Line);
            Add("The Lost Island of Jewels", RowKind.Line);
            Add("The Spunky Princess", RowKind.Line);
            Add("The Village", RowKind.Line);
            Add("", RowKind.BigGap);

            Add("CLASSICAL", RowKind.Head);
            Add("", RowKind.Gap);
            Add("Toccata and Fugue in D minor, BWV 565", RowKind.Line);
            Add("Johann Sebastian Bach   -   Public Domain", RowKind.Small);
            Add("", RowKind.Gap);
            Add("Danse Macabre, Op. 40", RowKind.Line);
            Add("Camille Saint-Saens", RowKind.Small);
            Add("Philadelphia Symphony Orchestra   -   CC0", RowKind.Small);
            Add("", RowKind.BigGap);

            Add("SOUND EFFECTS", RowKind.Head);
            Add("Original, generated procedurally for Haunted Match", RowKind.Small);
            Add("", RowKind.BigGap);

            Add("Licensed music used under", RowKind.Small);
            Add("Creative Commons Attribution 4.0", RowKind.Small);
            Add("creativecommons.org/licenses/by/4.0", RowKind.Small);
            Add("", RowKind.BigGap);
            Add("", RowKind.BigGap);
            Add("Thank you for playing!", RowKind.Name);
        }

        /// <summary>
        /// Line and the gap kinds share _fLine; gaps never reach DrawString.
        /// </summary>
        private Font FontFor(RowKind k)
        {
            switch (k)
            {
                case RowKind.Title: return _fTitle;
                case RowKind.Head: return _fHead;
                case RowKind.Sub: return _fSub;
                case RowKind.Name: return _fName;
                case RowKind.Small: return _fSmall;
                default: return _fLine;
            }
        }

        private Color ColorFor(RowKind k)
        {
            switch (k)
            {
                case RowKind.Title:
                case RowKind.Head: return Gold;
                case RowKind.Sub:
                case RowKind.Name: return Cream;
                case RowKind.Small: return Faint;
                default: return Soft;
            }
        }

        /// <summary>
        /// Fixed slot heights in pixels. MeasureContent and OnPaint both use these values, which
        /// keeps the total content height and the drawn layout in step.
        /// </summary>
        private int HeightFor(RowKind k)
        {
            switch (k)
            {
                case RowKind.Title: return 58;
                case RowKind.Head: return 44;
                case RowKind.Sub: return 34;
                case RowKind.Name: return 40;
                case RowKind.Line: return 28;
                case RowKind.Small: return 24;
                case RowKind.Gap: return 18;
                case RowKind.BigGap: return 42;
                default: return 28;
            }
        }

        /// <summary>
        /// For the current row list: 58 + 4×44 + 2×34 + 2×40 + 15×28 + 10×24 + 5×18 + 8×42 = 1468
        /// px.
        /// </summary>
        private int MeasureContent()
        {
            int total = 0;
            foreach (Row r in _rows) total += HeightFor(r.Kind);
            return total;
        }

        private void OnTick(object sender, EventArgs e)
        {
            if (!_done)
            {
                // Position comes from elapsed time, not per-tick increments, so late or dropped
                // timer ticks do not slow the scroll.
                _scroll = (float)((DateTime.Now - _start).TotalSeconds * ScrollSpeed);
                // Clamping stops the text exactly at the end; after this, ticks stop repainting
                // and only check the two-second hold.
                if (_scroll >= _maxScroll)
                {
                    _scroll = _maxScroll;
                    _done = true;
                    _doneAt = DateTime.Now;
                }
                Invalidate();
            }
            else if ((DateTime.Now - _doneAt).TotalSeconds >= 2.0)
            {
                _timer.Stop();
                Close();
            }
        }

        /// <summary>
        /// Left empty because OnPaint always covers the whole client area with the image or
        /// gradient, so erasing first would only add flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) { }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

            // Scene image, cover-cropped to fill the window
            if (_bg != null)
                DrawCover(g, _bg, ClientRectangle);
            else
                using (LinearGradientBrush lg = new LinearGradientBrush(ClientRectangle,
                    Color.FromArgb(20, 18, 28), Color.FromArgb(8, 8, 12), 90f))
                    g.FillRectangle(lg, ClientRectangle);

            // Darken the scene
            using (SolidBrush vb = new SolidBrush(Color.FromArgb(145, 8, 8, 14)))
                g.FillRectangle(vb, ClientRectangle);

            // Top and bottom 96 px bands darken toward the window edges. Alpha runs from 205 at
            // the edge to 0 inward, so rows fade in and out rather than cutting off.
            int fade = 96;
            using (LinearGradientBrush tb = new LinearGradientBrush(
                new Rectangle(0, 0, ClientSize.Width, fade),
                Color.FromArgb(205, 6, 6, 10), Color.FromArgb(0, 6, 6, 10), 90f))
                g.FillRectangle(tb, 0, 0, ClientSize.Width, fade);
            using (LinearGradientBrush bb = new LinearGradientBrush(
                new Rectangle(0, ClientSize.Height - fade, ClientSize.Width, fade),
                Color.FromArgb(0, 6, 6, 10), Color.FromArgb(205, 6, 6, 10), 90f))
                g.FillRectangle(bb, 0, ClientSize.Height - fade, ClientSize.Width, fade);

            // The first row starts at the bottom edge and moves up by the scroll distance. At
            // scroll 0 all rows lie below the window.
            float y = ClientSize.Height - _scroll;
            using (StringFormat sf = new StringFormat())
            {
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Near;
                foreach (Row r in _rows)
                {
                    int rh = HeightFor(r.Kind);
                    // Only rows with text that overlap the window, plus a 12 px margin above and
                    // below, are drawn.
                    if (r.Kind != RowKind.Gap && r.Kind != RowKind.BigGap && !string.IsNullOrEmpty(r.Text) &&
                        y + rh > -12 && y < ClientSize.Height + 12)
                    {
                        Font f = FontFor(r.Kind);
                        // Inset 18 px on each side and centered, with a rectangle 10 px taller
                        // than the row's slot.
                        RectangleF rect = new RectangleF(18f, y, ClientSize.Width - 36f, rh + 10f);
                        // A black copy offset 1.6 px right and down is drawn first as a drop
                        // shadow under the colored text.
                        using (SolidBrush shb = new SolidBrush(Color.FromArgb(190, 0, 0, 0)))
                            g.DrawString(r.Text, f, shb, new RectangleF(rect.X + 1.6f, rect.Y + 1.6f,
                                rect.Width, rect.Height), sf);
                        using (SolidBrush tb = new SolidBrush(ColorFor(r.Kind)))
                            g.DrawString(r.Text, f, tb, rect, sf);
                    }
                    // y advances for skipped and gap rows too, so every later row keeps its place.
                    y += rh;
                }
            }

            using (SolidBrush hb = new SolidBrush(Color.FromArgb(125, 232, 236, 246)))
            using (StringFormat sf = new StringFormat())
            {
                sf.Alignment = StringAlignment.Far;
                g.DrawString("Esc / click to close", _fHint, hb,
                    new RectangleF(0f, ClientSize.Height - 24, ClientSize.Width - 14f, 18f), sf);
            }
            // One-pixel translucent gold frame just inside the client edge.
            using (Pen pen = new Pen(Color.FromArgb(70, 255, 205, 92), 1f))
                g.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }

        /// <summary>
        /// Fills dst without distortion. The source is cropped to dst's aspect ratio, centered,
        /// then scaled. For example, a 1000x1000 image into 832x1232 gives dstAspect ≈ 0.675, so
        /// srcH = 1000, srcW = 675 and srcX = 162.
        /// </summary>
        internal static void DrawCover(Graphics g, Bitmap img, Rectangle dst)
        {
            // A missing image or a zero-size target draws nothing, which also avoids dividing by a
            // zero height.
            if (img == null || dst.Width < 1 || dst.Height < 1) return;
            float imgAspect = (float)img.Width / img.Height;
            float dstAspect = (float)dst.Width / dst.Height;
            int srcW, srcH, srcX, srcY;
            if (imgAspect > dstAspect)
            {
                srcH = img.Height;
                srcW = (int)Math.Round(img.Height * dstAspect);
                srcX = (img.Width - srcW) / 2;
                srcY = 0;
            }
            else
            {
                srcW = img.Width;
                srcH = (int)Math.Round(img.Width / dstAspect);
                srcX = 0;
                srcY = (img.Height - srcH) / 2;
            }
            g.DrawImage(img, dst, new Rectangle(srcX, srcY, srcW, srcH), GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Any key closes the window, not only the Esc named in the hint.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            Close();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Close();
        }

        /// <summary>
        /// Stops the timer first so no tick runs against disposed fonts.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _timer.Stop();
            _timer.Dispose();
            _fTitle.Dispose(); _fHead.Dispose(); _fSub.Dispose(); _fName.Dispose();
            _fLine.Dispose(); _fSmall.Dispose(); _fHint.Dispose();
            base.OnFormClosed(e);
        }
    }
}
