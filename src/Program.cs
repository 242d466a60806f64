using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PelveZa
{
    static class Program
    {
        public static string ExeDir = AppDomain.CurrentDomain.BaseDirectory;
        // Fields rather than constants so a test can point them at a folder of its own.
        public static string UserDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PelveZa");
        public static string MyCharmsDir = Path.Combine(UserDir, "my-charms");
        public static float Dpi = ReadDpi();

        [DllImport("user32.dll")] static extern bool SetProcessDPIAware();

        static float ReadDpi()
        {
            // Without DPI awareness Windows reports 96 and stretches the blurred windows itself.
            try { SetProcessDPIAware(); } catch { }
            // No window may exist before Main's SetCompatibleTextRenderingDefault, so the DPI is read
            // from the desktop. Forms opens the display first, which Mono's drawing then shares.
            GC.KeepAlive(Screen.PrimaryScreen);
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) return g.DpiX / 96f;
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length == 2 && args[0] == "--snapshot") { Snapshot.Make(args[1]); return; }
            if (args.Length == 1 && args[0] == "--selftest")
            {
                LatkanApp app = new LatkanApp();
                Console.Write(app.SelfTest());
                app.QuitNow();
                return;
            }
            Application.Run(new LatkanApp());
        }
    }
}
