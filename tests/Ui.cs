using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HauntedMatch;
using Xunit;

// The tests share settings.dat, progress.dat and one set of windows.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HauntedMatch.Tests
{
    /// <summary>Drives the forms as a user's input would, through their own handlers.</summary>
    internal static class Ui
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Any, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(o, args);
        }

        public static object Field(object o, string name) { return o.GetType().GetField(name, Any).GetValue(o); }

        public static void Click(Control c, int x, int y)
        {
            Call(c, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            Call(c, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        public static T Find<T>(Control parent, string text) where T : Control
        {
            return parent.Controls.OfType<T>().Single(c => c.Text == text);
        }

        public static string DataFile(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HauntedMatch", name);
        }

        /// <summary>No saved game or settings on disk, and the default settings in effect.</summary>
        public static void Reset()
        {
            GameSettings.SetCurrent(new GameSettings());
            Directory.CreateDirectory(DataFile(""));
            File.Delete(DataFile("progress.dat"));
            File.Delete(DataFile("settings.dat"));
        }
    }
}
