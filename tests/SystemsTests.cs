/*
 * Unit tests for scoring, effects, coin and scene loading, and volume scaling of music samples.
 * They check merge points and wave sums, the cycle of seven effect kinds and how effects run out,
 * that coin bitmaps are scaled and cached per set, how a level picks its scene, and that WAV
 * samples scale while the header stays intact.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using HauntedMatch;
using Xunit;

namespace HauntedMatch.Tests
{
    public class SystemsTests
    {
        /// <summary>
        /// Builds a group whose Sources list holds count copies of Point.Empty.
        /// </summary>
        private static MergeGroup Group(int newTier, int count, bool completes)
        {
            return new MergeGroup { NewTier = newTier, Sources = Enumerable.Repeat(Point.Empty, count).ToList(), Completes = completes };
        }

        [Fact]
        public void MergePointsFollowTheTableAndItsMultipliers()
        {
            ScoreSystem s = new ScoreSystem();
            Assert.Equal(10, s.MergePoints(1, 3, 1, false));
            // A first argument of 0 earns nothing, and the last argument being true changes the
            // result.
            Assert.Equal(0, s.MergePoints(0, 3, 1, false));
            Assert.Equal(8500, s.MergePoints(11, 3, 1, false));
            Assert.Equal(1280, s.MergePoints(5, 5, 3, false));
            Assert.Equal(206, s.MergePoints(3, 4, 2, true));
            Assert.Equal(10, s.MergePoints(1, 2, 0, false));
        }

        [Fact]
        public void AwardWaveSumsAWaveAndResetCurrentKeepsTotal()
        {
            ScoreSystem s = new ScoreSystem();
            // The wave's award is the sum of its groups, 25 + 175, and LastAward keeps that sum.
            Assert.Equal(25 + 175, s.AwardWave(new List<MergeGroup> { Group(2, 3, false), Group(3, 4, true) }, 1));
            Assert.Equal(200, s.LastAward);
            // A null wave awards 0 and sets LastAward to 0, while Current keeps 200.
            Assert.Equal(0, s.AwardWave(null, 2));
            Assert.Equal(0, s.LastAward);
            Assert.Equal(200, s.Current);
            // ResetCurrent zeroes only the current score; Total keeps the 200.
            s.ResetCurrent();
            Assert.Equal(0, s.Current);
            Assert.Equal(200, s.Total);
        }

        [Fact]
        public void EffectsRotateThroughTheSevenKindsAndRunOut()
        {
            EffectSystem fx = new EffectSystem();
            // A popup with an award of 0 starts nothing.
            fx.ScorePopup(10, 10, 20, 0);
            Assert.False(fx.Active);
            // The eighth firing wraps back to kind 0, so the next kind in the cycle is 1.
            for (int i = 0; i < 8; i++) Assert.Equal((EffectKind)(i % 7), fx.FireNextCycle(50, 50, 20, 1));
            Assert.Equal(1, fx.PeekNextCycle());
            // 120 updates are enough for every effect to end and for the shake and flash to return
            // to 0.
            for (int i = 0; i < 120; i++) fx.Update();
            Assert.False(fx.Active);
            Assert.Equal(0f, fx.ShakeX);
            Assert.Equal(0f, fx.FlashAlpha);
        }

        private static void SavePng(string path, int size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap b = new Bitmap(size, size)) b.Save(path, ImageFormat.Png);
        }

        [Fact]
        public void CoinsComeFromTheChosenSetScaledToSize()
        {
            // The source image is 7 px, so the coin must come back scaled to the requested 30.
            SavePng(Path.Combine(Assets.Dir, "coinsets", "gemstone", "bat_2.png"), 7);
            Assets.UseCoinSet("coinsets/gemstone");
            Bitmap coin = Assets.Coin(TileType.Bat, 2, 30);
            Assert.Equal(new Size(30, 30), coin.Size);
            // A second request returns the cached bitmap, until ResetQualityCaches drops the
            // cache.
            Assert.Same(coin, Assets.Coin(TileType.Bat, 2, 30));
            Assets.ResetQualityCaches();
            Assert.NotSame(coin, Assets.Coin(TileType.Bat, 2, 30));
            // An empty set name gives no coin, and GameForm then draws its fallback disc.
            Assets.UseCoinSet("");
            Assert.Null(Assets.Coin(TileType.Bat, 2, 30));
        }

        [Fact]
        public void LevelNTakesSceneNMinusOneModCount()
        {
            string dir = Path.Combine(Assets.Dir, "levels", "world2");
            // Scene i is i px wide, so a returned width identifies the scene; notes.txt must be
            // ignored as it is not a scene.
            for (int i = 1; i <= 3; i++) SavePng(Path.Combine(dir, "scene" + i + ".png"), i);
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "not a scene");
            Assert.Equal(1, Assets.LevelBg(2, 1).Width);
            Assert.Equal(3, Assets.LevelBg(2, 3).Width);
            // Level 5 takes scene (5 - 1) mod 3 + 1 = 2.
            Assert.Equal(2, Assets.LevelBg(2, 5).Width);
            // A world without scenes gives null, and GameForm then paints its gradient.
            Assert.Null(Assets.LevelBg(1, 1));
        }

        [Fact]
        public void MusicSamplesAreScaledByTheVolume()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // A 44-byte PCM WAV header: mono, 8000 Hz, 16000 bytes a second, 2-byte blocks of 16
            // bits, followed by a data chunk with two samples.
            w.Write("RIFF".ToCharArray()); w.Write(44); w.Write("WAVE".ToCharArray());
            w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
            w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(4); w.Write((short)1000); w.Write((short)-2000);
            // Volume 50 halves each sample, 1000 to 500 and -2000 to -1000, and the header bytes
            // stay as written.
            byte[] wav = Sound.ScaleSamples(ms.ToArray(), 50);
            Assert.Equal(500, BitConverter.ToInt16(wav, 44));
            Assert.Equal(-1000, BitConverter.ToInt16(wav, 46));
            Assert.Equal("fmt ", Encoding.ASCII.GetString(wav, 12, 4));
        }
    }
}
