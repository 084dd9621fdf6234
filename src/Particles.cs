/*
 * Runs short-lived merge effects. Spawn methods add Particle records to one shared list, Update
 * ages, moves and removes them, and Draw paints the survivors with opacity taken from their
 * remaining life. FireNextCycle turns a rotating counter into an EffectKind and passes it to Fire,
 * so successive calls step through the variants in enum order and wrap around. Screen shake and
 * the overlay flash are timers, not particles; Update turns them into the ShakeX/ShakeY and
 * FlashAlpha values the caller reads. Each Update call advances exactly one fixed step whatever
 * the real elapsed time, so effect speed follows the call rate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace HauntedMatch
{
    /// <summary>
    /// A single animated effect element (sparkle dot, confetti, ring pulse, +N popup).
    /// Plain mutable data; the EffectSystem owns, ages, and draws a pool of these.
    /// </summary>
    internal class Particle
    {
        public float X, Y;
        /// <summary>
        /// Velocities are in units per second and Update scales them by Dt; Gravity adds only to
        /// VY, so a positive value pulls downward in GDI+ screen coordinates.
        /// </summary>
        public float VX, VY;
        /// <summary>
        /// Draw fades by Life / MaxLife, so a particle spawned with Life below MaxLife starts
        /// partly faded: a Burst dot with Life 0.4 and MaxLife 0.68 starts at 0.59, boosted by 1.18
        /// to about 0.69 opacity.
        /// </summary>
        public float Life, MaxLife;
        /// <summary>
        /// Radius for dots, rings and flashes, and font size for text; Grow changes it per second
        /// and Update clamps it at 0.5, so a negative Grow never inverts the shape.
        /// </summary>
        public float Size;
        public float Grow;
        public float Gravity;
        /// <summary>
        /// Spin is in radians per second; Angle is read only by the star shape.
        /// </summary>
        public float Spin, Angle;
        public Color Color;
        /// <summary>
        /// Update ages a particle with any other Shape value, but Draw paints nothing for it.
        /// </summary>
        public int Shape;        // 0 dot, 1 star, 2 ring, 3 text, 4 flash
        /// <summary>
        /// Read only when Shape is 3.
        /// </summary>
        public string Text;
        /// <summary>
        /// Multiplies the life-based opacity; values below 1 make the shape fainter for its whole
        /// life.
        /// </summary>
        public float StartAlpha;
    }

    /// <summary>The seven effect variants, numbered in the order FireNextCycle rotates through them.</summary>
    public enum EffectKind { Burst, Sparkle, GlowPulse, ComboText, ScreenShake, Bounce, CascadeFlash }

    /// <summary>
    /// Frame-driven effect engine. Holds a particle pool plus screen-shake and cascade-flash
    /// state, cycles through the seven visual effect variants for successive merge cycles, and
    /// draws the particles. Update advances everything by one fixed 1/60 s step.
    /// </summary>
    public class EffectSystem
    {
        /// <summary>
        /// All spawn methods append here and only Update removes entries; the 256 only presizes the
        /// list and sets no cap on the count.
        /// </summary>
        private readonly List<Particle> _ps = new List<Particle>(256);
        private readonly Random _r = new Random();
        /// <summary>
        /// Changed only by FireNextCycle (modulo 7) and ResetCycle, so it stays in 0..6 and is a
        /// valid EffectKind.
        /// </summary>
        private int _cycle;
        /// <summary>
        /// Peak shake offset and seconds of shake left; the magnitude decays toward zero as the
        /// time runs out.
        /// </summary>
        private float _shakeMag, _shakeTime;
        /// <summary>
        /// Seconds of flash left and the starting duration, which Update divides by to scale
        /// FlashAlpha.
        /// </summary>
        private float _flashTime, _flashMax;

        /// <summary>
        /// Every Update advances all particles and timers by this one step.
        /// </summary>
        private const float Dt = 1.0f / 60f;

        private static readonly Color[] Confetti =
        {
            Color.FromArgb(255, 170,  60),
            Color.FromArgb(120, 220, 130),
            Color.FromArgb(190, 150, 255),
            Color.FromArgb(255, 226, 120),
            Color.FromArgb(120, 200, 255),
            Color.FromArgb(255, 120, 120)
        };

        /// <summary>X offset for the rendered frame (0 when not shaking).</summary>
        public float ShakeX { get; private set; }
        /// <summary>Y offset for the rendered frame (0 when not shaking).</summary>
        public float ShakeY { get; private set; }
        /// <summary>Overlay flash alpha, 0..~0.5.</summary>
        public float FlashAlpha { get; private set; }
        /// <summary>True while any effect is still running (particles, shake or flash). False once the engine is idle.</summary>
        public bool Active => _ps.Count > 0 || _shakeTime > 0f || _flashTime > 0f;

        /// <summary>Current position in the effect rotation (0..6).</summary>
        public int LastCycleIndex => _cycle;

        private Color Pick() { return Confetti[_r.Next(Confetti.Length)]; }
        /// <summary>
        /// Uniform value in [a, b), since NextDouble returns [0, 1).
        /// </summary>
        private float Rand(float a, float b) { return a + (float)_r.NextDouble() * (b - a); }

        /// <summary>Fires the effect for the current rotation slot and advances the rotation; returns kind fired.</summary>
        public EffectKind FireNextCycle(float cx, float cy, float radius, int chain)
        {
            // The cast works because the enum has exactly seven members, in the same order the
            // counter steps through.
            EffectKind k = (EffectKind)_cycle;
            Fire(k, cx, cy, radius, chain);
            // Wraps after the last kind: with _cycle at 6 (CascadeFlash), (6 + 1) % 7 gives 0,
            // which is Burst.
            _cycle = (_cycle + 1) % 7;
            return k;
        }

        /// <summary>Index of the next effect that will fire (0..6).</summary>
        public int PeekNextCycle() { return _cycle; }

        /// <summary>Resets the effect rotation back to Burst (0).</summary>
        public void ResetCycle()
        {
            _cycle = 0;
        }

        /// <summary>
        /// Fires one of the seven animated effect variants centred on (<paramref name="cx"/>, <paramref name="cy"/>).
        /// </summary>
        public void Fire(EffectKind kind, float cx, float cy, float radius, int chain)
        {
            // An out-of-range kind, possible only by casting an integer, matches no case and fires
            // nothing.
            switch (kind)
            {
                case EffectKind.Burst:       SpawnBurst(cx, cy, radius); break;
                case EffectKind.Sparkle:     SpawnSparkle(cx, cy, radius); break;
                case EffectKind.GlowPulse:   SpawnGlowPulse(cx, cy, radius); break;
                case EffectKind.ComboText:   SpawnComboText(cx, cy, radius, chain); break;
                case EffectKind.ScreenShake: SpawnScreenShake(cx, cy, radius); break;
                case EffectKind.Bounce:      SpawnBounce(cx, cy, radius); break;
                case EffectKind.CascadeFlash:SpawnCascadeFlash(cx, cy, radius); break;
            }
        }

        /// <summary>Clears every running effect and resets shake, flash and screen offsets to idle.</summary>
        public void Clear()
        {
            _ps.Clear();
            // The rotation position _cycle is kept; only ResetCycle moves it back to Burst.
            _shakeMag = _shakeTime = _flashTime = 0f;
            ShakeX = ShakeY = FlashAlpha = 0f;
        }

        /// <summary>
        /// Floating "+N" score popup anchored at (cx, cy), rising upward and
        /// fading. <paramref name="points"/> must be positive to show.
        /// </summary>
        public void ScorePopup(float cx, float cy, float radius, int points)
        {
            // Zero or negative awards show no popup.
            if (points <= 0) return;
            // The rise speed grows with the award and caps at 900 points: 300 points gives 300/600
            // = 0.5, so VY = -2.5 × radius, and the Gravity term slows the rise over its 1.05 s
            // life.
            _ps.Add(new Particle
            {
                X = cx, Y = cy - radius * 0.4f,
                VX = 0f, VY = -radius * (2.0f + Math.Min(1.5f, points / 600f)),
                Life = 1.05f, MaxLife = 1.05f,
                Size = radius * 0.9f, Grow = radius * 0.25f, Gravity = radius * 1.1f,
                Color = Color.FromArgb(255, 236, 150), Shape = 3,
                Text = "+" + points, StartAlpha = 1f
            });
        }

        public void SpawnBurst(float cx, float cy, float radius)
        {
            // Next(3) returns 0..2, so 8 to 10 dots, each thrown at a random angle and then pulled
            // down by the strong Gravity.
            int n = 8 + _r.Next(3);
            for (int i = 0; i < n; i++)
            {
                float a = Rand(0, (float)(Math.PI * 2));
                float sp = Rand(radius * 2.4f, radius * 5.0f);
                _ps.Add(new Particle
                {
                    X = cx, Y = cy,
                    VX = (float)Math.Cos(a) * sp, VY = (float)Math.Sin(a) * sp,
                    Life = Rand(0.4f, 0.68f), MaxLife = 0.68f,
                    Size = Rand(radius * 0.22f, radius * 0.4f), Grow = -radius * 0.22f,
                    Gravity = radius * 6.0f, Color = Pick(), Shape = 0, StartAlpha = 1f
                });
            }
        }

        public void SpawnSparkle(float cx, float cy, float radius)
        {
            // 11 to 14 stars, each placed up to 1.5 radii out along its own direction and moving
            // outward along the same direction.
            int n = 11 + _r.Next(4);
            for (int i = 0; i < n; i++)
            {
                float a = Rand(0, (float)(Math.PI * 2));
                float off = Rand(0, radius * 1.5f);
                float sp = Rand(radius * 1.0f, radius * 2.6f);
                // The extra upward VY with zero Gravity makes the stars drift up steadily; even
                // indexes are white and odd ones take a random confetti colour.
                _ps.Add(new Particle
                {
                    X = cx + (float)Math.Cos(a) * off, Y = cy + (float)Math.Sin(a) * off,
                    VX = (float)Math.Cos(a) * sp, VY = (float)Math.Sin(a) * sp - radius * 0.8f,
                    Life = Rand(0.55f, 1.05f), MaxLife = 1.05f,
                    Size = Rand(radius * 0.24f, radius * 0.42f), Grow = 0f, Gravity = 0f,
                    Spin = Rand(-6f, 6f), Angle = Rand(0, 6.28f),
                    Color = (i % 2 == 0 ? Color.White : Pick()), Shape = 1, StartAlpha = 1f
                });
            }
        }

        public void SpawnGlowPulse(float cx, float cy, float radius)
        {
            // Two expanding rings: the first starts at 0.55r and grows 5.6r per second for 0.5 s;
            // the second starts at 0.83r and grows 4.4r per second, and its Life of 0.42 against
            // MaxLife 0.5 makes it start at 84% fade.
            for (int i = 0; i < 2; i++)
            {
                _ps.Add(new Particle
                {
                    X = cx, Y = cy, VX = 0, VY = 0,
                    Life = 0.5f - i * 0.08f, MaxLife = 0.5f,
                    Size = radius * (0.55f + i * 0.28f), Grow = radius * (5.6f - i * 1.2f),
                    Color = (i == 0 ? Color.FromArgb(255, 226, 120) : Color.FromArgb(190, 150, 255)),
                    Shape = 2, StartAlpha = 0.85f
                });
            }
        }

        public void SpawnComboText(float cx, float cy, float radius, int chain)
        {
            // A chain below 1 still shows "+1".
            int display = Math.Max(1, chain);
            _ps.Add(new Particle
            {
                X = cx, Y = cy, VX = 0, VY = -radius * 2.4f,
                Life = 0.9f, MaxLife = 0.9f, Size = radius * 0.95f, Grow = radius * 0.4f,
                Gravity = radius * 1.2f, Color = Color.FromArgb(255, 226, 120),
                Shape = 3, Text = "+" + display, StartAlpha = 1f
            });
            // Three small white droplets thrown upward and pulled back down beside the text.
            for (int i = 0; i < 3; i++)
            {
                _ps.Add(new Particle
                {
                    X = cx, Y = cy,
                    VX = Rand(-radius * 1f, radius * 1f), VY = Rand(-radius * 2.6f, -radius * 1.4f),
                    Life = 0.5f, MaxLife = 0.5f, Size = radius * 0.14f, Grow = -radius * 0.1f,
                    Gravity = radius * 5f, Color = Color.White, Shape = 0, StartAlpha = 0.9f
                });
            }
        }

        public void SpawnScreenShake(float cx, float cy, float radius)
        {
            // Max keeps the stronger and longer of overlapping shakes instead of adding them, so
            // the timer never exceeds the 0.22 s that Update divides by.
            _shakeMag = Math.Max(_shakeMag, radius * 0.28f);
            _shakeTime = Math.Max(_shakeTime, 0.22f);
            // Adds a Burst at 0.8 of the radius so the shake also has particles.
            SpawnBurst(cx, cy, radius * 0.8f);
        }

        public void SpawnBounce(float cx, float cy, float radius)
        {
            // A fast outward ring: over its 0.22 s it grows from 0.2r to about 0.2 + 7.5 × 0.22 =
            // 1.85r.
            _ps.Add(new Particle
            {
                X = cx, Y = cy, VX = 0, VY = 0, Life = 0.22f, MaxLife = 0.22f,
                Size = radius * 0.2f, Grow = radius * 7.5f,
                Color = Color.FromArgb(120, 220, 130), Shape = 2, StartAlpha = 0.85f
            });
            // A shrinking ring: over 0.34 s it goes from 1.6r to about 1.6 − 3.6 × 0.34 ≈ 0.38r,
            // fading as it closes.
            _ps.Add(new Particle
            {
                X = cx, Y = cy, VX = 0, VY = 0, Life = 0.34f, MaxLife = 0.34f,
                Size = radius * 1.6f, Grow = -radius * 3.6f,
                Color = Color.FromArgb(255, 226, 120), Shape = 2, StartAlpha = 0.7f
            });
        }

        public void SpawnCascadeFlash(float cx, float cy, float radius)
        {
            // Unlike shake, the flash restarts at full length on each call instead of keeping the
            // longer timer.
            _flashMax = 0.28f; _flashTime = 0.28f;
            // 10 to 14 flash sparks rising from a box one radius wide and half a radius tall.
            int n = 10 + _r.Next(5);
            for (int i = 0; i < n; i++)
            {
                _ps.Add(new Particle
                {
                    X = cx + Rand(-radius, radius), Y = cy + Rand(-radius * .5f, radius * .5f),
                    VX = Rand(-radius * 1.2f, radius * 1.2f), VY = Rand(-radius * 4.5f, -radius * 2f),
                    Life = Rand(0.5f, 1.0f), MaxLife = 1.0f, Size = Rand(radius * .1f, radius * .22f),
                    Grow = -radius * 0.05f, Gravity = radius * 3.5f,
                    Color = (i % 2 == 0 ? Color.FromArgb(255, 170, 60) : Color.FromArgb(255, 226, 120)),
                    Shape = 4, StartAlpha = 0.95f
                });
            }
        }

        public void Update()
        {
            // Walking backwards keeps RemoveAt from shifting particles that have not been visited
            // yet.
            for (int i = _ps.Count - 1; i >= 0; i--)
            {
                Particle p = _ps[i];
                p.Life -= Dt;
                // Expired particles are removed before they move, so Draw never sees a particle
                // with zero or negative life.
                if (p.Life <= 0f) { _ps.RemoveAt(i); continue; }
                // Velocity is updated before position, so gravity already affects this step's
                // movement.
                p.VY += p.Gravity * Dt;
                p.X += p.VX * Dt;
                p.Y += p.VY * Dt;
                p.Size += p.Grow * Dt;
                p.Angle += p.Spin * Dt;
                if (p.Size < 0.5f) p.Size = 0.5f;
            }
            if (_shakeTime > 0f)
            {
                _shakeTime -= Dt;
                // Offsets return exactly to zero so the frame stops moving once the shake ends.
                if (_shakeTime <= 0f) { ShakeX = ShakeY = 0f; _shakeMag = 0f; }
                else
                {
                    // The amplitude falls linearly with the time left: with 0.11 s left, t = 0.5
                    // and each axis gets a fresh random offset within ±half the peak.
                    float t = _shakeTime / 0.22f;
                    float a = _shakeMag * t;
                    ShakeX = Rand(-a, a); ShakeY = Rand(-a, a);
                }
            }
            if (_flashTime > 0f)
            {
                _flashTime -= Dt;
                // On the first step after a flash starts, 0.2633 / 0.28 × 0.5 ≈ 0.47, falling
                // linearly to 0.
                FlashAlpha = _flashTime <= 0f ? 0f : (_flashTime / _flashMax) * 0.5f;
            }
        }

        public void Draw(Graphics g)
        {
            // The caller's smoothing mode is saved here and put back at the end, so drawing
            // effects does not change the Graphics state.
            SmoothingMode old = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            for (int k = 0; k < _ps.Count; k++)
            {
                Particle p = _ps[k];
                float a = p.Life / p.MaxLife;
                if (a > 1f) a = 1f;
                // The 1.18 boost holds a StartAlpha 1 particle at full opacity until its life
                // fraction falls below about 0.85 (1 / 1.18); after that it fades.
                int al = (int)(255f * a * p.StartAlpha * 1.18f);
                if (al > 255) al = 255;
                // Fully transparent particles are skipped, so no brush or font is created for
                // them.
                if (al <= 0) continue;
                // Keeps the particle's RGB and replaces only its alpha.
                Color col = Color.FromArgb(al, p.Color);
                switch (p.Shape)
                {
                    case 0:
                        using (var b = new SolidBrush(col))
                            g.FillEllipse(b, p.X - p.Size, p.Y - p.Size, p.Size * 2, p.Size * 2);
                        break;
                    case 1:
                        DrawStar(g, p.X, p.Y, p.Size, p.Angle, col);
                        break;
                    case 2:
                        // The pen width scales with the ring size but stays at least 1.5 so small
                        // rings remain visible.
                        float pw = Math.Max(1.5f, p.Size * 0.16f);
                        using (var pen = new Pen(col, pw))
                            g.DrawEllipse(pen, p.X - p.Size, p.Y - p.Size, p.Size * 2, p.Size * 2);
                        break;
                    case 3:
                        // The font size has a floor of 8. A black shadow at 60% of the text alpha
                        // is drawn 1.5 units down and right first, then the coloured text is drawn
                        // over it, both centred on the particle.
                        using (var font = new Font("Segoe UI", Math.Max(8f, p.Size), FontStyle.Bold))
                        using (var shade = new SolidBrush(Color.FromArgb((int)(al * 0.6f), 0, 0, 0)))
                        using (var body = new SolidBrush(col))
                        using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                        {
                            g.DrawString(p.Text, font, shade, p.X + 1.5f, p.Y + 1.5f, sf);
                            g.DrawString(p.Text, font, body, p.X, p.Y, sf);
                        }
                        break;
                    case 4:
                        // A halo 1.8 times the size in the particle colour at 40% alpha, then a
                        // pale core of radius Size that ignores p.Color.
                        using (var f = new SolidBrush(Color.FromArgb((int)(al * 0.4f), p.Color)))
                            g.FillEllipse(f, p.X - p.Size * 1.8f, p.Y - p.Size * 1.8f, p.Size * 3.6f, p.Size * 3.6f);
                        using (var ctr = new SolidBrush(Color.FromArgb(al, 255, 245, 210)))
                            g.FillEllipse(ctr, p.X - p.Size, p.Y - p.Size, p.Size * 2, p.Size * 2);
                        break;
                }
            }
            g.SmoothingMode = old;
        }

        private static void DrawStar(Graphics g, float cx, float cy, float r, float ang, Color col)
        {
            // Inner points at 0.38 of the outer radius give narrow arms.
            float outer = r, inner = r * 0.38f;
            var pts = new PointF[8];
            for (int i = 0; i < 8; i++)
            {
                // Eight vertices 45° apart alternate outer and inner, making a four-pointed star
                // whose tips sit at ang, ang + 90°, and so on.
                float rad = (i % 2 == 0) ? outer : inner;
                double a = ang + i * (Math.PI / 4);
                pts[i] = new PointF(cx + (float)Math.Cos(a) * rad, cy + (float)Math.Sin(a) * rad);
            }
            using (var b = new SolidBrush(col)) g.FillPolygon(b, pts);
        }
    }
}
