using System;
using System.IO;
using System.Media;
using System.Text;
using System.Threading;

namespace HauntedMatch
{
    /// <summary>
    /// Music from Assets/music beside the program, looped, and the effects, generated in code.
    /// Everything plays through SoundPlayer; with no sound card or no music file it is silent,
    /// and sound errors are swallowed like GameSettings' file errors.
    /// </summary>
    public static class Sound
    {
        private static int _volume = GameSettings.Current.Volume;   // 0-100
        private static bool _sfxOn = GameSettings.Current.SfxOn;
        private static volatile SoundPlayer _music;
        // The thread that loops the music under Mono; null on Windows.
        private static Thread _loop;
        // The track and volume the music plays at; -1 while no music plays.
        private static int _track = -1, _musicVolume = -1;
        // The unscaled file of the last track read, so a volume change does not read it again.
        private static string _rawFile;
        private static byte[] _raw;

        /// <summary>Volume, effects and music as GameSettings.Current has them.</summary>
        public static void ApplyAudioSettings()
        {
            GameSettings s = GameSettings.Current;
            _volume = s.Volume;
            _sfxOn = s.SfxOn;
            SetMusicOnLive(s.MusicOn, s.MusicTrack);
        }

        public static void PreviewTrack(int i) { PlayMusic(i); }

        public static void SetMusicOnLive(bool on, int track)
        {
            if (on) PlayMusic(track); else StopMusic();
        }

        public static void SetSfxOnLive(bool on) { _sfxOn = on; }

        /// <summary>The music, if any plays, restarts at the new volume.</summary>
        public static void SetVolumeLive(int v)
        {
            _volume = v;
            if (_track >= 0) PlayMusic(_track);
        }

        public static void Shutdown() { StopMusic(); }

        public static void Drop() { Effect(520, 260, 0.09); }

        public static void Merge() { Effect(440, 990, 0.2); }

        /// <summary>Starting the track that already plays at the same volume does nothing.</summary>
        private static void PlayMusic(int track)
        {
            if (track == _track && _volume == _musicVolume) return;
            StopMusic();
            _track = track;
            _musicVolume = _volume;
            // The silent track has no file.
            string f = new GameSettings { MusicTrack = track }.MusicFile();
            if (f == null) return;
            try {
                if (f != _rawFile) { _raw = File.ReadAllBytes(Path.Combine(Assets.Dir, "music", f)); _rawFile = f; }
                SoundPlayer p = _music = new SoundPlayer(new MemoryStream(ScaleSamples((byte[])_raw.Clone(), _volume)));
                // Mono's PlayLooping loses a Stop() that comes before its pool thread begins, so
                // there the music loops on a thread of its own, which StopMusic stops until it ends.
                if (Type.GetType("Mono.Runtime") == null) p.PlayLooping();
                else (_loop = new Thread(() => { while (_music == p) p.PlaySync(); }) { IsBackground = true }).Start();
            } catch { _music = null; }
        }

        private static void StopMusic()
        {
            _track = -1;
            SoundPlayer p = _music;
            Thread t = _loop;
            _music = null;
            if (p == null) return;
            try { p.Stop(); p.Dispose(); } catch { }
            if (t != null) new Thread(() => { do { p.Stop(); } while (!t.Join(20)); }) { IsBackground = true }.Start();
        }

        private static void Effect(double f0, double f1, double seconds)
        {
            if (!_sfxOn) return;
            try { new SoundPlayer(new MemoryStream(Tone(f0, f1, seconds))).Play(); } catch { }
        }

        /// <summary>A tone sweeping from f0 to f1 Hz and fading out, as 16-bit mono wav data at the current volume.</summary>
        private static byte[] Tone(double f0, double f1, double seconds)
        {
            const int rate = 22050;
            int n = (int)(rate * seconds);
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + n * 2); w.Write(Encoding.ASCII.GetBytes("WAVE"));
            // PCM, mono, rate, bytes a second, bytes a frame, bits a sample.
            w.Write(Encoding.ASCII.GetBytes("fmt ")); w.Write(16); w.Write((short)1); w.Write((short)1);
            w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(n * 2);
            double phase = 0;
            for (int i = 0; i < n; i++) {
                double t = (double)i / n;
                phase += 2 * Math.PI * (f0 + (f1 - f0) * t) / rate;
                w.Write((short)(Math.Sin(phase) * (1 - t) * 16000));
            }
            return ScaleSamples(ms.ToArray(), _volume);
        }

        /// <summary>
        /// Scales the 16-bit samples of PCM wav data by volume (0-100), in place; wav data of
        /// another sample size is left as it is.
        /// </summary>
        public static byte[] ScaleSamples(byte[] wav, int volume)
        {
            int bits = 0;
            for (int off = 12; off + 8 <= wav.Length; ) {
                string id = Encoding.ASCII.GetString(wav, off, 4);
                int size = BitConverter.ToInt32(wav, off + 4);
                if (id == "fmt ") bits = BitConverter.ToInt16(wav, off + 22);
                else if (id == "data" && bits == 16) {
                    int end = Math.Min(wav.Length, off + 8 + size);
                    for (int i = off + 8; i + 1 < end; i += 2) {
                        int v = BitConverter.ToInt16(wav, i) * volume / 100;
                        wav[i] = (byte)v;
                        wav[i + 1] = (byte)(v >> 8);
                    }
                }
                // Chunks are padded to an even size.
                off += 8 + size + (size & 1);
            }
            return wav;
        }
    }
}
