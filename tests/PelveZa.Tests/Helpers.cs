using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// One UI thread at a time: the windows, the menus and the static Library and L are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelveZa.Tests
{
    /// A fresh user folder for each test, and the program started in it as Main starts it.
    public abstract class Fresh : IDisposable
    {
        internal LatkanApp app;
        protected string dir = Path.Combine(Path.GetTempPath(), "pelveza-" + Guid.NewGuid().ToString("N"));
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        protected Fresh()
        {
            Program.UserDir = dir;
            Program.MyCharmsDir = Path.Combine(dir, "my-charms");
            Directory.CreateDirectory(dir);
        }

        internal LatkanApp Start(params CharmCfg[] charms)
        {
            if (charms.Length > 0) new Settings { Charms = charms.ToList() }.Save();
            return app = new LatkanApp();
        }

        internal CharmWindow StartOne() { Start(); return Wins[0]; }

        internal List<CharmWindow> Wins { get { return Field<List<CharmWindow>>(app, "wins"); } }

        internal static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name, Any).GetValue(o); }
        internal static void SetField(object o, string name, object v) { o.GetType().GetField(name, Any).SetValue(o, v); }
        internal static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Any).Invoke(o, args);
        }

        /// The charm's menu as ShowCharmMenu fills it: its own items, then the global ones.
        internal ToolStripItemCollection Menu(CharmWindow w)
        {
            ContextMenuStrip m = new ContextMenuStrip();
            Call(app, "FillCharmMenu", m.Items, w);
            Call(app, "AddGlobal", m.Items);
            return m.Items;
        }

        /// Clicks through a fresh menu of the charm, each step named by its text or its English end.
        internal ToolStripMenuItem Click(CharmWindow w, params string[] path)
        {
            ToolStripItemCollection items = Menu(w);
            ToolStripMenuItem it = null;
            foreach (string s in path)
            {
                it = items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text == s) ?? items.OfType<ToolStripMenuItem>().First(i => i.Text.EndsWith(s));
                items = it.DropDownItems;
            }
            it.PerformClick();
            return it;
        }

        /// Answers the modal dialogs as they open, in order. "text=>Button" types the text into the
        /// dialog's text fields before it clicks the button.
        internal static Timer Answer(params string[] answers)
        {
            int n = 0;
            HashSet<Form> done = new HashSet<Form>();
            Timer t = new Timer { Interval = 200 };
            t.Tick += delegate
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal && x.Visible && !done.Contains(x));
                if (f == null || n == answers.Length) return;
                done.Add(f);
                string[] a = answers[n++].Split(new[] { "=>" }, StringSplitOptions.None);
                List<Control> all = new List<Control>();
                Walk(f, all);
                if (a.Length == 2)
                    foreach (Control c in all)
                        if (c is TextBox || c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown) c.Text = a[0];
                ((Button)all.First(c => c is Button && c.Text.EndsWith(a[a.Length - 1]))).PerformClick();
            };
            t.Start();
            return t;
        }

        static void Walk(Control c, List<Control> all)
        {
            foreach (Control k in c.Controls) { all.Add(k); Walk(k, all); }
        }

        /// Where the charm's end of the rope is, on the screen.
        internal static PointF End(CharmWindow w)
        {
            PointF e = Field<PointF[]>(w, "p").Last();
            return new PointF(w.Left + e.X, w.Top + e.Y);
        }

        internal static void Steps(CharmWindow w, int n) { for (int i = 0; i < n; i++) w.Step(); }

        public void Dispose()
        {
            if (app != null) app.QuitNow();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
