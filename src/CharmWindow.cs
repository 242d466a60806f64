using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PelveZa
{
    /// One charm on its rope: a borderless, topmost window over the whole swing area, transparent
    /// around what it draws. The rope is a chain of points hanging from the top edge of the screen,
    /// moved by Verlet steps: each point keeps the speed it had, gravity pulls it down, and the
    /// rope's pieces may go slack but never stretch.
    class CharmWindow : Form
    {
        public CharmCfg Cfg;
        LatkanApp app;
        const int N = 12;                 // rope points, as many as Snapshot draws
        const float Damp = 0.993f;        // share of the speed kept each tick: settles in seconds
        PointF[] p = new PointF[N];       // now; p[0] is the hanging point
        PointF[] q = new PointF[N];       // one tick ago, so p - q is the speed
        float seg, size, grav;
        Bitmap charm;
        Rectangle scr;
        bool dragging, moving;
        PointF grab;
        int grabX;
        static Random rnd = new Random();
        double phase = rnd.NextDouble() * 2 * Math.PI, ticks;

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr after, int x, int y, int cx, int cy, uint flags);

        public CharmWindow(LatkanApp app, CharmCfg c)
        {
            this.app = app;
            Cfg = c;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            DoubleBuffered = true;
            // Near black, so the anti-aliased edges blend into a faint shadow rather than a colour.
            BackColor = TransparencyKey = Color.FromArgb(1, 2, 3);
            Rebuild();
        }

        protected override bool ShowWithoutActivation { get { return true; } }

        public void Rebuild()
        {
            Screen[] all = Screen.AllScreens;
            scr = (Cfg.Monitor >= 0 && Cfg.Monitor < all.Length ? all[Cfg.Monitor] : Screen.PrimaryScreen).Bounds;
            size = 92 * Cfg.Size * Program.Dpi;
            seg = Cfg.RopeLen * Program.Dpi / (N - 1);
            grav = 0.6f * Program.Dpi;
            // The window reaches as far as rope and charm can swing: to either side and down.
            int reach = (int)(Cfg.RopeLen * Program.Dpi + size + 12 * Program.Dpi);
            Bounds = new Rectangle(scr.Left + (int)(Cfg.X * scr.Width) - reach, scr.Top, 2 * reach, reach);
            // Every point starts at the hanging point, so the charm drops from the top edge.
            for (int i = 0; i < N; i++) p[i] = q[i] = new PointF(reach, 0);
            Bitmap old = charm;
            charm = Library.Fitted(Cfg.Id, Cfg.Frame == "none" ? size : size * 0.72f, Cfg.Tint);
            if (old != null) old.Dispose();
            Invalidate();
        }

        public void Nudge(float dx, float dy)
        {
            q[N - 1].X -= dx;
            q[N - 1].Y -= dy;
        }

        public void KeepTop()
        {
            // HWND_TOPMOST with NOSIZE | NOMOVE | NOACTIVATE, so typing elsewhere goes on.
            try { SetWindowPos(Handle, new IntPtr(-1), 0, 0, 0, 0, 0x13); }
            catch (Exception) { BringToFront(); }
        }

        public void Step()
        {
            ticks++;
            if (moving) MoveTop();
            // The breeze pushes the charm to and fro, slower than it swings by itself.
            float wind = app.S.Breeze ? grav * 0.15f * (float)Math.Sin(ticks * 0.03 + phase) : 0;
            float moved = 0;
            for (int i = 1; i < N; i++)
            {
                if (i == N - 1 && dragging) continue;
                float vx = (p[i].X - q[i].X) * Damp, vy = (p[i].Y - q[i].Y) * Damp;
                q[i] = p[i];
                p[i] = new PointF(p[i].X + vx + (i == N - 1 ? wind : 0), p[i].Y + vy + grav);
                moved = Math.Max(moved, Math.Abs(vx) + Math.Abs(vy));
            }
            if (dragging)
            {
                Point m = PointToClient(Cursor.Position);
                float tx = m.X - grab.X - p[0].X, ty = Math.Max(0, m.Y - grab.Y);
                // The charm can be pulled no further than its rope reaches.
                float d = (float)Math.Sqrt(tx * tx + ty * ty), most = seg * (N - 1);
                if (d > most) { tx *= most / d; ty *= most / d; }
                q[N - 1] = p[N - 1];
                p[N - 1] = new PointF(p[0].X + tx, ty);
                moved = 1;
            }
            for (int k = 0; k < 20; k++)
                for (int i = 0; i < N - 1; i++) Tie(i);
            // The top edge of the screen is the ceiling.
            for (int i = 1; i < N; i++) if (p[i].Y < 0) p[i].Y = 0;
            // A charm at rest is not painted again, so hanging charms cost nothing.
            if (Visible && moved > 0.01f) Invalidate();
        }

        // Pulls two neighbouring points back together where their piece of rope is overstretched.
        // The charm weighs four times a rope point; the hanging point and a held charm don't move.
        void Tie(int i)
        {
            float w0 = i == 0 ? 0 : 1, w1 = i + 1 < N - 1 ? 1 : dragging ? 0 : 0.25f;
            float dx = p[i + 1].X - p[i].X, dy = p[i + 1].Y - p[i].Y;
            float d = (float)Math.Sqrt(dx * dx + dy * dy);
            if (d <= seg || w0 + w1 == 0) return;
            float k = (d - seg) / d / (w0 + w1);
            p[i] = new PointF(p[i].X + dx * k * w0, p[i].Y + dy * k * w0);
            p[i + 1] = new PointF(p[i + 1].X - dx * k * w1, p[i + 1].Y - dy * k * w1);
        }

        // Ctrl + drag: the hanging point follows the mouse along the top edge of its screen.
        void MoveTop()
        {
            int top = Math.Max(scr.Left, Math.Min(scr.Right, Cursor.Position.X - grabX + (int)p[0].X));
            int d = top - (int)p[0].X - Left;
            if (d == 0) return;
            Left += d;
            // The rope keeps its place on the screen, so the charm trails behind the moved point.
            for (int i = 1; i < N; i++) { p[i].X -= d; q[i].X -= d; }
            Cfg.X = (top - scr.Left) / (float)scr.Width;
        }

        // The charm's middle, in line with the last piece of rope.
        PointF Middle()
        {
            float dx = p[N - 1].X - p[N - 2].X, dy = p[N - 1].Y - p[N - 2].Y;
            float d = (float)Math.Sqrt(dx * dx + dy * dy), r = 6 * Program.Dpi + size / 2;
            return d < 0.01f ? new PointF(p[N - 1].X, p[N - 1].Y + r) : new PointF(p[N - 1].X + dx / d * r, p[N - 1].Y + dy / d * r);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            PointF c = Middle();
            if (e.Button != MouseButtons.Left || Math.Abs(e.X - c.X) > size * 0.6f || Math.Abs(e.Y - c.Y) > size * 0.6f) return;
            if ((ModifierKeys & Keys.Control) != 0) { moving = true; grabX = Cursor.Position.X - Left; }
            else { dragging = true; grab = new PointF(e.X - p[N - 1].X, e.Y - p[N - 1].Y); }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right) app.ShowCharmMenu(this, Cursor.Position);
            if (e.Button != MouseButtons.Left) return;
            if (moving) app.S.Save();
            if (dragging) Sounds.Play(app.S.Sound);
            moving = dragging = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            Styles.DrawRope(g, p, Cfg.Rope, Program.Dpi);
            PointF l = p[N - 1], c = Middle();
            // Drawn as Snapshot draws it, turned to hang in line with the rope.
            GraphicsState st = g.Save();
            g.TranslateTransform(l.X, l.Y);
            g.RotateTransform((float)(Math.Atan2(l.X - c.X, c.Y - l.Y) * 180 / Math.PI));
            float top = 6 * Program.Dpi;
            if (Cfg.Frame != "none")
            {
                Styles.DrawFrame(g, 0, top + size / 2, size, Cfg.Frame);
                top += (size - charm.Height) / 2;
            }
            g.DrawImage(charm, -charm.Width / 2f, top, charm.Width, charm.Height);
            g.Restore(st);
        }
    }
}
