/*
 * Tests the menu, settings and credits windows: dragging the menu and closing it by Quit or Esc,
 * Save and Cancel in the settings dialog, the checks Load applies to a settings file with bad
 * values, and credits closing on any key or click.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using HauntedMatch;
using Xunit;

namespace HauntedMatch.Tests
{
    public class MenuAndSettingsTests
    {
        [Fact]
        public void TheMenuDragsAndClosesOnQuitOrEsc()
        {
            Ui.Reset();
            MenuForm m = new MenuForm();
            m.Show();
            Point at = m.Location;
            // A press at (10, 10) followed by a move to (40, 30) must shift the window by (30,
            // 20).
            Ui.Call(m, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
            Ui.Call(m, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 40, 30, 0));
            Assert.Equal(new Point(at.X + 30, at.Y + 20), m.Location);
            // Quit must close and dispose the menu.
            Ui.Call(Ui.Find<Control>(m, "Quit"), "OnClick", EventArgs.Empty);
            Assert.True(m.IsDisposed);

            m = new MenuForm();
            m.Show();
            Ui.Call(m, "OnKeyDown", new KeyEventArgs(Keys.Escape));
            Assert.True(m.IsDisposed);
        }

        [Fact]
        public void SaveStoresWhatTheControlsHold()
        {
            Ui.Reset();
            using (SettingsForm f = new SettingsForm(GameSettings.Current)) {
                f.Show();
                ((CheckBox[])Ui.Field(f, "_colorChecks"))[5].Checked = true;
                ((NumericUpDown)Ui.Field(f, "_level")).Value = 4;
                ((NumericUpDown)Ui.Field(f, "_goal")).Value = 12;
                ((TrackBar)Ui.Field(f, "_volume")).Value = 35;
                ((ComboBox)Ui.Field(f, "_music")).SelectedIndex = 15;
                ((ComboBox)Ui.Field(f, "_quality")).SelectedIndex = 0;
                ((CheckBox)Ui.Field(f, "_showFps")).Checked = true;
                // The controls above were set directly; Save must copy each one into the settings
                // and end the dialog with OK.
                Ui.Find<Button>(f, "Save").PerformClick();
                Assert.Equal(DialogResult.OK, f.DialogResult);
            }
            // Both the reloaded file and the in-memory Current must hold the saved values.
            foreach (GameSettings s in new[] { GameSettings.Load(), GameSettings.Current }) {
                Assert.Equal("Ghost,Pumpkin,Bat,Slime,Flame", string.Join(",", s.ActiveTypes));
                Assert.Equal(4, s.CompleteLevel);
                Assert.Equal(12, s.GoalCompletions);
                Assert.Equal(35, s.Volume);
                Assert.Equal(15, s.MusicTrack);
                Assert.Equal(0, s.Quality);
                Assert.True(s.ShowFps);
            }
        }

        [Fact]
        public void CancelLeavesTheSettingsAsTheyWere()
        {
            Ui.Reset();
            // Saving first gives a file to compare against after Cancel.
            GameSettings.Current.Save();
            string before = File.ReadAllText(Ui.DataFile("settings.dat"));
            GameSettings current = GameSettings.Current;
            using (SettingsForm f = new SettingsForm(current)) {
                f.Show();
                ((TrackBar)Ui.Field(f, "_volume")).Value = 10;
                ((CheckBox)Ui.Field(f, "_showFps")).Checked = true;
                Ui.Find<Button>(f, "Cancel").PerformClick();
                // Cancel gives back the very object it was handed, with the edited controls
                // ignored.
                Assert.Same(current, f.Result);
            }
            // The file must be unchanged byte for byte.
            Assert.Equal(before, File.ReadAllText(Ui.DataFile("settings.dat")));
            Assert.Same(current, GameSettings.Current);
        }

        [Fact]
        public void LoadFallsBackToThreeColorsAndClampsVolumeAndQuality()
        {
            Ui.Reset();
            // A type list with unusable entries, a volume above range and a negative quality.
            File.WriteAllText(Ui.DataFile("settings.dat"), "ActiveTypes=4,9,x\nVolume=250\nQuality=-3\nShowFps=1\n");
            GameSettings s = GameSettings.Load();
            // The whole type list falls back to the three defaults; volume is clamped to 100 and
            // quality to 0.
            Assert.Equal("Ghost,Pumpkin,Bat", string.Join(",", s.ActiveTypes));
            Assert.Equal(100, s.Volume);
            Assert.Equal(0, s.Quality);
            Assert.True(s.ShowFps);
        }

        [Fact]
        public void CreditsCloseOnAKeyOrAClick()
        {
            CreditsForm c = new CreditsForm();
            c.Show();
            // Any key closes the credits, not only Esc.
            Ui.Call(c, "OnKeyDown", new KeyEventArgs(Keys.A));
            Assert.True(c.IsDisposed);

            c = new CreditsForm();
            c.Show();
            Ui.Call(c, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            Assert.True(c.IsDisposed);
        }
    }
}
