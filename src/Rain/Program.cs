/*
 * Animates slanted raindrops falling in a maximized, borderless GraphABC window until the Escape
 * key is released. Main sets up the runtime modules, then draw_rain fills a fixed array of TDrop
 * objects with random positions, lengths and widths. It then loops forever, clearing the window
 * and drawing and advancing every drop. Each drop reads the shared wind_degree and wind_speed
 * constants from Program for its slant and drift.
 */
using static GraphABC.GraphABC;
using static PABCSystem.PABCSystem;

namespace rain
{
    public class TDrop
    {
        public int x1, x2, y1, len, wid, hv, vv;
        public TDrop(int xx1, int yy1, int length, int width)
        {
            x1 = xx1;
            y1 = yy1;
            len = length;
            wid = width;
            // Fall speed equals width, so a drop of width 3 falls 3 pixels per frame.
            vv = width;
            // x2 is the lower end's x, so with wind_degree -5 the lower end sits 5 pixels left of
            // the top.
            x2 = x1 + Program.wind_degree;
        }
        public void render()
        {
            Pen().Color = RGB(151, 69, 255);
            Pen().Width = wid;
            Line(x1, y1, x2, y1 + len);
        }
        public void move()
        {
            y1 += vv;
            x1 += Program.wind_speed;
            x2 = x1 + Program.wind_degree;
            // Restarting up to 500 pixels above the top staggers when drops re-enter.
            if (y1 >= Window().Height) y1 = -Random(500);
            // Wrapping happens only on the side the wind pushes toward: with wind_speed -1, a drop
            // past the left edge reappears 0 to 199 pixels beyond the right edge.
            if (x1 <= 0 && Program.wind_speed < 0)
            {
                x1 = Random(200) + Window().Width;
                x2 = x1 + Program.wind_degree;
            }
            if (x1 >= Window().Width && Program.wind_speed > 0)
            {
                x1 = -Random(200);
                x2 = x1 + Program.wind_degree;
            }
        }
    }

    public class Program
    {
        public const int rain_drops = 650;
        public const int wind_degree = -5;
        public const int wind_speed = -1;
        public static TDrop[] arr_rain;
        public static bool modules_ready;
        public static void esc(int key)
        {
            // 27 is the Escape key code.
            if (key == 27)
            {
                Halt();
            }
        }
        public static void draw_rain()
        {
            Window().Maximize();
            MainForm().FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            // Drawing is buffered until each Redraw, so the clear between frames never shows.
            LockDrawing();
            System.Array.Resize(ref arr_rain, rain_drops);
            for (int i = 0; i < arr_rain.Length; i++)
            {
                // Negative start heights bring the rain in gradually, with lengths of 10 to 24 and
                // widths of 1 to 3.
                arr_rain[i] = new TDrop(Random(Window().Width), -Random(rain_drops), Random(15) + 10, Random(3) + 1);
            }
            while (true)
            {
                // draw logic
                ClearWindow(RGB(231, 212, 255));
                for (int i = 0; i < arr_rain.Length; i++)
                {
                    arr_rain[i].render();
                    arr_rain[i].move();
                }
                Redraw();
                // flow logic
                OnKeyUp = esc;
            }
        }
        public static void init_modules()
        {
            // The flag makes module setup run once even if init_modules is called again.
            if (!modules_ready)
            {
                modules_ready = true;
                PABCSystem.PABCSystem.__CONFIG__.Add("locale", "ru");
                PABCSystem.PABCSystem.__CONFIG__.Add("full_locale", "ru-RU");
                __RedirectIOMode.__RedirectIOMode.__InitModule__();
                GraphABC.GraphABC.__InitModule__();
                PABCSystem.PABCSystem.__InitModule__();
                PABCExtensions.PABCExtensions.__InitModule__();
            }
        }
        public static void e() {
        }
        public static void Main()
        {
            init_modules();
            e();
            draw_rain();
            PABCSystem.PABCSystem.__FinalizeModule__();
        }
    }
}
