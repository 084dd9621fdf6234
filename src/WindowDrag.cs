using System.Drawing;
using System.Windows.Forms;

namespace HauntedMatch
{
    /// <summary>
    /// Lets a borderless form be moved: pressing the left button on the form's own surface and
    /// moving drags the window.
    /// </summary>
    public static class WindowDrag
    {
        public static void Enable(Form f)
        {
            bool down = false;
            Point grab = Point.Empty;
            f.MouseDown += delegate(object s, MouseEventArgs e) {
                if (e.Button == MouseButtons.Left) { down = true; grab = e.Location; }
            };
            // The form moves with the pointer, so the pointer keeps its place on the form.
            f.MouseMove += delegate(object s, MouseEventArgs e) {
                if (down) f.Location = new Point(f.Left + e.X - grab.X, f.Top + e.Y - grab.Y);
            };
            f.MouseUp += delegate { down = false; };
        }
    }
}
