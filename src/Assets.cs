using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace HauntedMatch
{
    /// <summary>
    /// The game's art, from the Assets folder beside the program. Art is not shipped: every
    /// loader returns null where its file is missing or unreadable, and the callers draw their
    /// plain fallback. Loaded images are cached, so nothing is loaded twice.
    /// </summary>
    public static class Assets
    {
        public static readonly string Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets");

        // Loaded images by path; a null entry remembers a missing or unreadable file.
        private static readonly Dictionary<string, Bitmap> _images = new Dictionary<string, Bitmap>();
        // Coins scaled to a size at the current quality, by path and size.
        private static readonly Dictionary<string, Bitmap> _scaled = new Dictionary<string, Bitmap>();
        private static string _coinDir = GameSettings.Current.CoinSetFolder();

        /// <summary>Interpolation for Quality 0 Low, 1 Medium, 2 High.</summary>
        private static readonly InterpolationMode[] Modes = {
            InterpolationMode.NearestNeighbor, InterpolationMode.Bilinear, InterpolationMode.HighQualityBicubic };

        private static readonly Color[] Families = {
            Color.FromArgb(150, 210, 255),   // Ghost
            Color.FromArgb(255, 150, 40),    // Pumpkin
            Color.FromArgb(170, 110, 230),   // Bat
            Color.FromArgb(120, 220, 90),    // Slime
            Color.FromArgb(235, 230, 210),   // Skull
            Color.FromArgb(240, 70, 60)      // Flame
        };

        /// <summary>The menu art, 832 x 1232.</summary>
        public static Bitmap Menu() { return Load(Path.Combine(Dir, "menu.png")); }

        public static Bitmap SettingsBg() { return Load(Path.Combine(Dir, "settings.png")); }

        /// <summary>
        /// Level n of a world takes image (n-1) mod count of the images in levels/world{world},
        /// sorted by name.
        /// </summary>
        public static Bitmap LevelBg(int world, int level)
        {
            List<string> files = new List<string>();
            try {
                foreach (string f in Directory.GetFiles(Path.Combine(Dir, "levels", "world" + world))) {
                    string ext = Path.GetExtension(f).ToLowerInvariant();
                    if (ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".bmp") files.Add(f);
                }
            } catch { }
            if (files.Count == 0) return null;
            files.Sort(StringComparer.Ordinal);
            return Load(files[(level - 1) % files.Count]);
        }

        public static Color FamilyColor(TileType t) { return Families[(int)t]; }

        /// <summary>The folder Coin loads from, relative to Assets; "" (Classic) is Assets itself.</summary>
        public static void UseCoinSet(string folder) { _coinDir = folder; }

        /// <summary>The coin for a tile, scaled to size x size at the current quality, or null.</summary>
        public static Bitmap Coin(TileType type, int tier, int size)
        {
            string path = Path.Combine(Dir, _coinDir, type.ToString().ToLowerInvariant() + "_" + tier + ".png");
            string key = path + "|" + size;
            Bitmap b;
            if (_scaled.TryGetValue(key, out b)) return b;
            Bitmap src = Load(path);
            if (src != null) {
                b = new Bitmap(size, size);
                using (Graphics g = Graphics.FromImage(b)) {
                    g.InterpolationMode = Modes[GameSettings.Current.Quality];
                    g.DrawImage(src, 0, 0, size, size);
                }
            }
            _scaled[key] = b;
            return b;
        }

        /// <summary>Drops the scaled coins, so they are made again at the new quality.</summary>
        public static void ResetQualityCaches()
        {
            foreach (Bitmap b in _scaled.Values) if (b != null) b.Dispose();
            _scaled.Clear();
        }

        private static Bitmap Load(string path)
        {
            Bitmap b;
            if (_images.TryGetValue(path, out b)) return b;
            try { if (File.Exists(path)) b = new Bitmap(path); } catch { b = null; }
            _images[path] = b;
            return b;
        }
    }
}
