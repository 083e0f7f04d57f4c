// Stand-in for the GraphABC graphics unit of the Pascal runtime that Program.cs was compiled against:
// only the members Program.cs calls, written from those calls. The graphics window is a Windows Forms
// form with its message loop on a thread of its own; drawing goes to an off-screen picture, shared
// under a lock, and whatever touches the form is done on the form's thread.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace GraphABC
{
    public class GraphABCPen
    {
        public Color Color = Color.Black;
        public int Width = 1;
    }

    public class GraphABCWindow
    {
        // The size of the drawing area.
        public int Width => GraphABC.form.ClientSize.Width;
        public int Height => GraphABC.form.ClientSize.Height;

        // Takes the whole screen by its bounds, so it works with no window manager too.
        public void Maximize() => GraphABC.form.Invoke((Action)(() =>
        {
            GraphABC.maximized = true;
            GraphABC.Fill();
        }));
    }

    public static class GraphABC
    {
        internal static Form form;
        internal static bool maximized;
        static Bitmap picture;
        static Graphics canvas;
        static bool locked;
        static readonly GraphABCPen pen = new GraphABCPen();
        static readonly GraphABCWindow window = new GraphABCWindow();

        // Called with the key code when a key is released in the window.
        public static Action<int> OnKeyUp;

        // Opens the graphics window and returns once it shows.
        public static void __InitModule__()
        {
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            picture = new Bitmap(screen.Width, screen.Height);
            canvas = Graphics.FromImage(picture);
            canvas.Clear(Color.White);
            var shown = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                form = new Form { ClientSize = new Size(640, 480) };
                form.Paint += (s, e) => { lock (picture) e.Graphics.DrawImage(picture, 0, 0); };
                form.KeyUp += (s, e) => OnKeyUp?.Invoke((int)e.KeyCode);
                // A maximized window that changes size, as when its border is taken away, fills
                // the screen again.
                form.SizeChanged += (s, e) => { if (maximized) form.BeginInvoke((Action)Fill); };
                form.FormClosed += (s, e) => Environment.Exit(0);
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            shown.WaitOne();
        }

        internal static void Fill() => form.Bounds = Screen.PrimaryScreen.Bounds;

        public static GraphABCWindow Window() => window;
        public static Form MainForm() => form;
        public static GraphABCPen Pen() => pen;
        public static Color RGB(int r, int g, int b) => Color.FromArgb(r, g, b);

        // From here on drawing goes only to the off-screen picture, until Redraw shows it.
        public static void LockDrawing() => locked = true;

        public static void Redraw() => form.Invoke((Action)form.Refresh);

        public static void ClearWindow(Color color)
        {
            lock (picture) canvas.Clear(color);
            Drawn();
        }

        public static void Line(int x1, int y1, int x2, int y2)
        {
            lock (picture)
                using (var p = new System.Drawing.Pen(pen.Color, pen.Width))
                    canvas.DrawLine(p, x1, y1, x2, y2);
            Drawn();
        }

        static void Drawn()
        {
            if (!locked) Redraw();
        }
    }
}
