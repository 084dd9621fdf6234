/*
 * Loads, holds and saves the player's game options as "key=value" lines in a file under the user's
 * application-data folder. Current loads that file the first time it is read, and SetCurrent swaps
 * in a new object. Load starts from the field defaults and overwrites only the keys it recognises,
 * while Save writes every field back in the same format. MusicFile and CoinSetFolder turn the
 * stored indexes into entries of the parallel static arrays, and ToLevelConfig passes the gameplay
 * fields to LevelConfig.Generate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace HauntedMatch
{
    // Player-chosen game settings. The game's ruleset (which colors appear and how
    // many matching tiles complete one level) lives here; the defaults are 4 colors,
    // complete by reaching level 3.
    public class GameSettings
    {
        /// <summary>
        /// Load clears this list and refills it from the file, so these four types stay in place
        /// only when the file has no ActiveTypes line.
        /// </summary>
        public List<TileType> ActiveTypes = new List<TileType> {
            TileType.Ghost, TileType.Pumpkin, TileType.Bat, TileType.Slime
        };
        public int CompleteLevel = 3;     // a matching group is counted once it merges up to this level
        public int GoalCompletions = 8;   // total group completions needed to win
        public int MusicTrack = 0;        // index into MusicFiles
        public int CoinSet = 0;           // index into CoinSetFolders (0 = Classic)
        public int Volume = 80;           // master volume, 0-100
        public bool MusicOn = true;
        public bool SfxOn = true;
        public int Rows = 10;              // playfield size
        public int Cols = 8;
        public int Quality = 2;            // 0 Low, 1 Medium, 2 High
        public bool ShowFps = false;       // optional FPS counter

        public static readonly string[] QualityNames = { "Low", "Medium", "High" };

        /// <summary>
        /// Index i here names the track whose file is MusicFiles[i]; both arrays hold 16 entries.
        /// </summary>
        public static readonly string[] MusicNames = {
            "Toccata & Fugue (organ)", "Danse Macabre", "Spellbound", "Classic Horror",
            "Apprehension", "Ghost Story", "Spectral Mist", "Phantom Reverie",
            "Goblin's Quest", "Distant Moors", "The Old Crypt Map", "Ghosties' Night Out",
            "Cursed Treasure", "Pumpkin Princess", "Sleepy Hollow", "None (silent)" };
        /// <summary>
        /// The last entry is null, paired with "None (silent)", so choosing that track gives
        /// MusicFile() a null file name.
        /// </summary>
        public static readonly string[] MusicFiles = {
            "music_toccata.wav", "music_danse_macabre.wav", "music_spellbound.wav", "music_classic_horror.wav",
            "music_apprehension.wav", "music_ghost_story.wav", "music_digital_clouds.wav", "music_imaginary_places.wav",
            "music_kingdom_quest.wav", "music_far_away_places.wav", "music_rpg_map.wav", "music_ghosties_night.wav",
            "music_lost_island.wav", "music_spunky_princess.wav", "music_village.wav", null };
        public static readonly string[] CoinSetNames = { "Classic", "Gemstone", "Enamel", "Runestone", "Neon", "Potion" };
        /// <summary>
        /// Parallel to CoinSetNames by index; Classic at index 0 has no subfolder.
        /// </summary>
        public static readonly string[] CoinSetFolders = { "", "coinsets/gemstone", "coinsets/enamel", "coinsets/runestone", "coinsets/neon", "coinsets/potion" };

        // The settings currently in effect, loaded from disk on first use.
        private static GameSettings _current;
        /// <summary>
        /// Lazy: the first read calls Load(), and later reads return the same object until
        /// SetCurrent replaces it.
        /// </summary>
        public static GameSettings Current { get { return _current ?? (_current = Load()); } }
        /// <summary>
        /// A null argument is ignored, so Current never goes back to being unloaded.
        /// </summary>
        public static void SetCurrent(GameSettings s) { if (s != null) _current = s; }

        /// <summary>
        /// An index outside the array falls back to the first track instead of throwing, e.g.
        /// MusicTrack = 20 gives MusicFiles[0], while 15 gives the null silent entry.
        /// </summary>
        public string MusicFile()
        {
            if (MusicTrack >= 0 && MusicTrack < MusicFiles.Length) return MusicFiles[MusicTrack];
            return MusicFiles[0];
        }
        public string CoinSetFolder()
        {
            // An index outside the array gives the same folder as Classic.
            return (CoinSet >= 0 && CoinSet < CoinSetFolders.Length) ? CoinSetFolders[CoinSet] : "";
        }
        internal static string PathOnDisk(string file = "settings.dat")
        {
            // CreateDirectory does nothing if the folder already exists, so calling this before
            // every read or write is harmless.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HauntedMatch");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, file);
        }
        public static GameSettings Load()
        {
            GameSettings s = new GameSettings();
            // Any exception ends parsing, and s is returned with whatever keys were read before
            // the failure.
            try {
                string p = PathOnDisk();
                // With no file yet, the caller gets all field defaults.
                if (!File.Exists(p)) return s;
                foreach (string raw in File.ReadAllLines(p)) {
                    int eq = raw.IndexOf('=');
                    // Lines without '=' or starting with '=' have no key and are skipped.
                    if (eq <= 0) continue;
                    string key = raw.Substring(0, eq), val = raw.Substring(eq + 1);
                    // Unknown keys are ignored and a repeated key keeps its last value; only
                    // Volume (0-100) and Quality (0-2) are clamped here, and unparsable numbers
                    // take the default passed to ToInt.
                    if (key == "ActiveTypes") {
                        // Clearing first means the file's list replaces the defaults instead of
                        // adding to them.
                        s.ActiveTypes.Clear();
                        foreach (string t in val.Split(',')) {
                            // Entries that are not whole numbers from 0 to 5 are dropped, so
                            // "0,9,2" keeps only 0 and 2.
                            int v; if (int.TryParse(t, out v) && v >= 0 && v <= 5) s.ActiveTypes.Add((TileType)v);
                        }
                    } else if (key == "CompleteLevel") s.CompleteLevel = ToInt(val, 3);
                    else if (key == "GoalCompletions") s.GoalCompletions = ToInt(val, 8);
                    else if (key == "Rows") s.Rows = ToInt(val, 10);
                    else if (key == "Cols") s.Cols = ToInt(val, 8);
                    else if (key == "MusicTrack") s.MusicTrack = ToInt(val, 0);
                    else if (key == "CoinSet") s.CoinSet = ToInt(val, 0);
                    else if (key == "Volume") s.Volume = Math.Max(0, Math.Min(100, ToInt(val, 80)));
                    else if (key == "MusicOn") s.MusicOn = val != "0";
                    else if (key == "SfxOn") s.SfxOn = val != "0";
                    else if (key == "Quality") s.Quality = Math.Max(0, Math.Min(2, ToInt(val, 2)));
                    else if (key == "ShowFps") s.ShowFps = val != "0";
                }
                // A list shorter than three, such as one left by dropped entries, is replaced by
                // the first three default types.
                if (s.ActiveTypes.Count < 3)
                    s.ActiveTypes = new List<TileType> { TileType.Ghost, TileType.Pumpkin, TileType.Bat };
            } catch { }
            return s;
        }
        public void Save()
        {
            try {
                // Booleans are written as 1/0, and Load treats any value other than "0" as true.
                StringBuilder sb = new StringBuilder();
                string[] ats = new string[ActiveTypes.Count];
                // Tile types are stored as their integer values, joined by commas, the form Load
                // parses back.
                for (int i = 0; i < ats.Length; i++) ats[i] = ((int)ActiveTypes[i]).ToString();
                sb.AppendLine("ActiveTypes=" + string.Join(",", ats));
                sb.AppendLine("CompleteLevel=" + CompleteLevel);
                sb.AppendLine("GoalCompletions=" + GoalCompletions);
                sb.AppendLine("Rows=" + Rows);
                sb.AppendLine("Cols=" + Cols);
                sb.AppendLine("MusicTrack=" + MusicTrack);
                sb.AppendLine("CoinSet=" + CoinSet);
                sb.AppendLine("Volume=" + Volume);
                sb.AppendLine("MusicOn=" + (MusicOn ? "1" : "0"));
                sb.AppendLine("SfxOn=" + (SfxOn ? "1" : "0"));
                sb.AppendLine("Quality=" + Quality);
                sb.AppendLine("ShowFps=" + (ShowFps ? "1" : "0"));
                // Rewrites the whole file, and any error while writing is swallowed.
                File.WriteAllText(PathOnDisk(), sb.ToString());
            } catch { }
        }
        public LevelConfig ToLevelConfig()
        {
            return LevelConfig.Generate(ActiveTypes, CompleteLevel, GoalCompletions, null, Rows, Cols, 0);
        }
        internal static int ToInt(string s, int def)
        {
            // Parses with the invariant culture, so only plain integers (with optional sign and
            // surrounding spaces) count; anything else, including null, returns def.
            int v; return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : def;
        }
    }
}
