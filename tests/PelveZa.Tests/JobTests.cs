/*
 * Drives the whole program through its jobs. Each test starts the app with given charm settings,
 * advances the charm physics one Step at a time, opens menus and clicks their items by text path.
 * It then checks the windows, the screen positions and what a fresh Settings.Load reads back. The
 * last two tests run the built executable as a separate process instead.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace PelveZa.Tests
{
    /// One test a job of shared/JOBS.md, each through the program as LatkanApp joins it.
    public class JobTests : Fresh
    {
        /// <summary>
        /// Starts a default diya and an om at X 0.3. The om must begin with its rope end at the
        /// screen top and, after 300 steps, hang at 0.3 of the screen width (±2 px) and about 150
        /// scaled pixels down.
        /// </summary>
        [Fact]
        public void StartHangsEverySavedCharmFromTheTopAndWelcomesOnce()
        {
            Start(new CharmCfg(), new CharmCfg { Id = "om", X = 0.3f });
            Assert.True(Field<NotifyIcon>(app, "tray").Visible);
            Assert.Equal(new[] { "diya", "om" }, Wins.Select(w => w.Cfg.Id));
            CharmWindow om = Wins[1];
            Assert.True(om.Visible);
            Screen s = Screen.PrimaryScreen;
            Assert.Equal(s.Bounds.Top, End(om).Y);
            Steps(om, 300);
            // On a 1920-pixel-wide primary screen, this allows 574 to 578 from its left edge.
            Assert.InRange(End(om).X, s.Bounds.Left + 0.3f * s.Bounds.Width - 2, s.Bounds.Left + 0.3f * s.Bounds.Width + 2);
            // The range lets the end sit a little short of, or slightly beyond, the default rope
            // length of 150.
            Assert.InRange(End(om).Y - s.Bounds.Top, 150 * Program.Dpi * 0.95f, 150 * Program.Dpi * 1.1f);
            Assert.True(File.Exists(Path.Combine(dir, "welcome-shown.txt")));
        }

        /// <summary>
        /// The charm is grabbed 40 scaled pixels below its resting end and dragged 100 px left in
        /// ten steps. It must trail more than 60 px left, swing over 20 px past rest after release,
        /// and settle within 1 px after 2000 more steps.
        /// </summary>
        [Fact]
        public void DraggedCharmSwingsOnAndSettles()
        {
            CharmWindow w = StartOne();
            Steps(w, 300);
            PointF rest = End(w);
            Cursor.Position = Point.Round(new PointF(rest.X, rest.Y + 40 * Program.Dpi));
            // Mouse event coordinates are relative to the window, hence the subtraction of Left
            // and Top.
            Call(w, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, Cursor.Position.X - w.Left, Cursor.Position.Y - w.Top, 0));
            for (int i = 1; i <= 10; i++) { Cursor.Position = new Point(Cursor.Position.X - 10, Cursor.Position.Y); w.Step(); }
            Assert.True(End(w).X < rest.X - 60);
            Call(w, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            float right = 0;
            for (int i = 0; i < 150; i++) { w.Step(); right = Math.Max(right, End(w).X - rest.X); }
            Assert.True(right > 20, "swings through to the other side");
            Steps(w, 2000);
            Assert.InRange(End(w).X, rest.X - 1, rest.X + 1);
        }

        /// <summary>
        /// Moving the cursor 100 px left in one step must move the window by exactly 100 px. It
        /// must also save X lowered by 100 over the screen width, e.g. 0.85 − 100/1920 ≈ 0.798,
        /// checked to three decimals.
        /// </summary>
        [Fact]
        public void CtrlDragMovesTheHangingPointAndKeepsIt()
        {
            CharmWindow w = StartOne();
            int left = w.Left;
            // Control can't be held from here, so the grab starts where OnMouseDown starts it.
            SetField(w, "moving", true);
            SetField(w, "grabX", Cursor.Position.X - w.Left);
            Cursor.Position = new Point(Cursor.Position.X - 100, Cursor.Position.Y);
            w.Step();
            Call(w, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Assert.Equal(left - 100, w.Left);
            Assert.Equal(0.85f - 100f / Screen.PrimaryScreen.Bounds.Width, Settings.Load().Charms[0].X, 3);
        }

        /// <summary>
        /// Opens both menus, then checks the charm menu: "Change charm" comes first, quit comes
        /// last, and there is one submenu per category, five in all.
        /// </summary>
        [Fact]
        public void CharmAndTrayMenusOpenAndEndWithTheGlobalItems()
        {
            Start(new CharmCfg(), new CharmCfg { Id = "dil" });
            app.ShowCharmMenu(Wins[1], new Point(100, 100));
            Call(app, "ShowTrayMenu");
            ToolStripItemCollection m = Menu(Wins[1]);
            Assert.EndsWith("Change charm", m[0].Text);
            Assert.EndsWith("Quit PelveZa", m[m.Count - 1].Text);
            Assert.Equal(5, ((ToolStripMenuItem)m[0]).DropDownItems.Count);
        }

        [Fact]
        public void ChangeCharmFromACategoryAndMyCharmsHintWhileEmpty()
        {
            CharmWindow w = StartOne();
            // Index 4 is the "my" category, the last of the five; with no user files, its first
            // item is a disabled hint.
            ToolStripMenuItem my = (ToolStripMenuItem)((ToolStripMenuItem)Menu(w)[0]).DropDownItems[4];
            Assert.False(my.DropDownItems[0].Enabled);
            Click(w, "Change charm", "Fun", "Peacock");
            Assert.Equal("mor", w.Cfg.Id);
            Assert.Equal("mor", Settings.Load().Charms[0].Id);
            // Index 3 is the Fun category, where only the chosen Peacock is checked in the rebuilt
            // menu.
            Assert.EndsWith("Peacock", ((ToolStripMenuItem)((ToolStripMenuItem)Menu(w)[0]).DropDownItems[3]).DropDownItems.Cast<ToolStripMenuItem>().Single(i => i.Checked).Text);
        }

        /// <summary>
        /// Each menu choice must show on the window at once and reach the saved file; Long maps to
        /// a rope of 220 and Centre to X 0.5.
        /// </summary>
        [Fact]
        public void RestyleShowsAtOnceAndIsSaved()
        {
            CharmWindow w = StartOne();
            int width = w.Width;
            Click(w, "Rope style", "Gold chain");
            Click(w, "Frame", "Gold round frame");
            Click(w, "Change colour", "Saffron");
            Click(w, "Size", "130%");
            Click(w, "Rope length", "Long");
            Click(w, "Position (left ↔ right)", "Centre");
            CharmCfg c = Settings.Load().Charms[0];
            Assert.Equal(new object[] { "gold", "gold", "kesaria", 1.3f, 220, 0.5f }, new object[] { c.Rope, c.Frame, c.Tint, c.Size, c.RopeLen, c.X });
            Assert.True(w.Width > width);
            // Centre puts the window's middle within one pixel of the screen's middle.
            Assert.InRange(w.Left + w.Width / 2 - Screen.PrimaryScreen.Bounds.Width / 2, -1, 1);
            ToolStripMenuItem tints = Menu(w).OfType<ToolStripMenuItem>().First(i => i.Text.EndsWith("Change colour"));
            // Compares the middle pixel of the first and fourth colour swatches, so those two
            // swatches must differ in tint.
            Assert.NotEqual(((Bitmap)tints.DropDownItems[0].Image).GetPixel(24, 24), ((Bitmap)tints.DropDownItems[3].Image).GetPixel(24, 24));
        }

        /// <summary>
        /// The screen item exists only with more than one screen, so on a single display the test
        /// stops after that check.
        /// </summary>
        [Fact]
        public void WhichScreenIsOfferedWithTwoScreensAndMovesTheCharm()
        {
            CharmWindow w = StartOne();
            bool offered = Menu(w).OfType<ToolStripMenuItem>().Any(i => i.Text.EndsWith("Which screen"));
            Assert.Equal(Screen.AllScreens.Length > 1, offered);
            if (!offered) return;
            Click(w, "Which screen", "Screen 2  " + Screen.AllScreens[1].Bounds.Width + "×" + Screen.AllScreens[1].Bounds.Height);
            Assert.Equal(1, Settings.Load().Charms[0].Monitor);
            Rectangle two = Screen.AllScreens[1].Bounds;
            // The window's horizontal middle must sit at the saved X fraction of screen two,
            // truncated, with its top on that screen's top edge.
            Assert.Equal(new Point(two.Left + (int)(0.85f * two.Width), two.Top), new Point(w.Left + w.Width / 2, w.Top));
        }

        /// <summary>
        /// Five steps after the push, the end must be more than 30 px right of rest; dropping again
        /// puts the end back at the window top.
        /// </summary>
        [Fact]
        public void SwingPushesAndDropStartsFromTheTopAgain()
        {
            CharmWindow w = StartOne();
            Steps(w, 300);
            float x = End(w).X;
            Click(w, "Give it a swing");
            Steps(w, 5);
            Assert.True(End(w).X > x + 30);
            Click(w, "Drop down again");
            Assert.Equal(w.Top, End(w).Y);
        }

        /// <summary>
        /// A single charm offers no remove item; the second charm is saved at X 0.73 with a rope of
        /// 220.
        /// </summary>
        [Fact]
        public void HangOneMoreUpToSixAndRemoveOnlyWhileTwo()
        {
            CharmWindow first = StartOne();
            Assert.DoesNotContain(Menu(first).OfType<ToolStripMenuItem>(), i => i.Text.EndsWith("Remove this charm"));
            Click(first, "Hang one more charm");
            CharmCfg c = Settings.Load().Charms[1];
            Assert.Equal(0.73f, c.X, 3);
            Assert.Equal(220, c.RopeLen);
            // Six more clicks would make eight, but the count stays at six and the hang item
            // becomes disabled.
            for (int i = 0; i < 6; i++) Click(first, "Hang one more charm");
            Assert.Equal(6, Wins.Count);
            Assert.False(Menu(first).OfType<ToolStripMenuItem>().First(i => i.Text.EndsWith("Hang one more charm")).Enabled);
            CharmWindow last = Wins[5];
            // Removing disposes that window and leaves five charms in the saved file.
            Click(last, "Remove this charm");
            Assert.Equal(5, Wins.Count);
            Assert.True(last.IsDisposed);
            Assert.Equal(5, Settings.Load().Charms.Count);
        }

        /// <summary>
        /// Uses a 300 × 200 bitmap and a text file named .png; the cancelled run and the junk run
        /// must both leave no charm folder behind.
        /// </summary>
        [Fact]
        public void PhotoCharmRoundOrPlainCancelAndNoImage()
        {
            Start();
            string photo = Path.Combine(dir, "Face.png"), junk = Path.Combine(dir, "junk.png");
            using (Bitmap b = new Bitmap(300, 200)) b.Save(photo);
            File.WriteAllText(junk, "no image");
            using (Answer(photo + "=>Open", "Cancel")) Call(app, "MakePhotoCharm");
            using (Answer(junk + "=>Open", "Yes", "OK")) Call(app, "MakePhotoCharm");
            Assert.False(Directory.Exists(Program.MyCharmsDir));
            using (Answer(photo + "=>Open", "Yes", "No")) Call(app, "MakePhotoCharm");
            string made = Directory.GetFiles(Program.MyCharmsDir).Single();
            Assert.StartsWith("Face_", Path.GetFileName(made));
            // The answers Yes then No give a square 240 × 240 charm, unlike the 240 × 160 plain
            // result in PlainPhotoKeepsItsShape.
            using (Bitmap b = new Bitmap(made)) Assert.Equal(new Size(240, 240), b.Size);
            // The new photo charm replaces the id of the only window rather than hanging a second
            // one.
            Assert.Equal("my:" + Path.GetFileNameWithoutExtension(made), Wins[0].Cfg.Id);
            Assert.Equal("my", Library.Find(Wins[0].Cfg.Id).Cat);
        }

        /// <summary>
        /// Whitespace-only text creates nothing; "Maa" with Yes hangs a second window with a
        /// my:Maa_ id and leaves the first as the diya.
        /// </summary>
        [Fact]
        public void WordCharmHangsOnANewRopeAndBlankDoesNothing()
        {
            Start();
            using (Answer("   =>Create")) Call(app, "MakeTextCharm");
            Assert.False(Directory.Exists(Program.MyCharmsDir));
            using (Answer("Maa=>Create", "Yes")) Call(app, "MakeTextCharm");
            Assert.Equal(2, Wins.Count);
            Assert.StartsWith("my:Maa_", Wins[1].Cfg.Id);
            Assert.Equal("diya", Wins[0].Cfg.Id);
        }

        /// <summary>
        /// With the breeze on, the end must still wander more than 10 px after 1000 steps; once it
        /// is off, 3000 steps bring it back within 1 px of the window's horizontal middle.
        /// </summary>
        [Fact]
        public void BreezeKeepsTheCharmSwaying()
        {
            CharmWindow w = StartOne();
            Click(w, "Gentle breeze");
            Assert.True(Settings.Load().Breeze);
            Steps(w, 1000);
            float lo = float.MaxValue, hi = float.MinValue;
            for (int i = 0; i < 300; i++) { w.Step(); lo = Math.Min(lo, End(w).X); hi = Math.Max(hi, End(w).X); }
            Assert.True(hi - lo > 10);
            Click(w, "Gentle breeze");
            Steps(w, 3000);
            Assert.InRange(End(w).X - w.Left, w.Width / 2 - 1, w.Width / 2 + 1);
        }

        [Fact]
        public void SoundChoiceIsSaved()
        {
            CharmWindow w = StartOne();
            Click(w, "Sound", "Ghungroo");
            // The saved value is the lower-case id, not the menu text.
            Assert.Equal("ghungroo", Settings.Load().Sound);
        }

        [Fact]
        public void HideAndShowCharms()
        {
            CharmWindow w = StartOne();
            Click(w, "Hide charms for now");
            Assert.False(w.Visible);
            Assert.True(Settings.Load().Hidden);
            Click(w, "Show charms");
            Assert.True(w.Visible);
            Assert.False(Settings.Load().Hidden);
        }

        [Fact]
        public void StartWithWindowsWritesAndRemovesTheRunEntry()
        {
            const string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
            // Windows always has the Run key; Mono's own registry gets it here as the host would.
            Registry.CurrentUser.CreateSubKey(run).Dispose();
            CharmWindow w = StartOne();
            Click(w, "Start with Windows");
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(run))
                Assert.Equal("\"" + Application.ExecutablePath + "\"", k.GetValue("PelveZa"));
            // Click returns the item from the menu built after the first click, which shows it
            // checked; this click then removes the value.
            Assert.True(Click(w, "Start with Windows").Checked);
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(run))
                Assert.Null(k.GetValue("PelveZa"));
        }

        /// <summary>
        /// Menu texts follow the chosen language in menus built after the change; the first item's
        /// text is compared in full, icon included.
        /// </summary>
        [Fact]
        public void LanguageChangesTheMenusBuiltAfterIt()
        {
            CharmWindow w = StartOne();
            Click(w, "Language", "English");
            Assert.Equal("🔄 Change charm", Menu(w)[0].Text);
            Click(w, "Language", "हिंदी");
            Assert.Equal("🔄 charm बदलें", Menu(w)[0].Text);
            Assert.Equal("hi", Settings.Load().Lang);
        }

        /// <summary>
        /// Opening the folder from the menu creates it, and the guide must sit next to the
        /// executable.
        /// </summary>
        [Fact]
        public void MyCharmsFolderIsMadeWhenOpenedAndTheGuideShipsBesideTheExe()
        {
            CharmWindow w = StartOne();
            Click(w, "Open my charms folder");
            Assert.True(Directory.Exists(Program.MyCharmsDir));
            Assert.True(File.Exists(Path.Combine(Program.ExeDir, "guide.html")));
        }

        [Fact]
        public void QuitSavesAndTheNextStartBringsItAllBack()
        {
            CharmWindow w = StartOne();
            // Changed on Cfg directly, so only the save done on quit can carry it to the next
            // start.
            w.Cfg.Rope = "moti";
            Click(w, "Quit PelveZa");
            // With the app cleared, StartOne starts again from the saved file.
            app = null;
            CharmCfg c = StartOne().Cfg;
            Assert.Equal("moti", c.Rope);
        }

        /// Runs the built exe as a user would, in a user folder of the test's own.
        string Exe(string args)
        {
            string exe = Path.Combine(Program.ExeDir, "PelveZa.exe");
            // Under Mono, the exe is run through the mono host with its quoted path as the first
            // argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo si = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + args)
            { UseShellExecute = false, RedirectStandardOutput = true };
            si.EnvironmentVariables["XDG_CONFIG_HOME"] = dir;
            si.EnvironmentVariables["APPDATA"] = dir;
            using (Process p = Process.Start(si))
            {
                // Reading all output before WaitForExit keeps a full output pipe from stalling the
                // child.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output;
            }
        }

        [Fact]
        public void SelfTestPrintsEachLanguage()
        {
            string[] lines = Exe("--selftest").Split('\n');
            Assert.StartsWith("hi: top=", lines[0]);
            Assert.StartsWith("hien: top=", lines[1]);
            Assert.EndsWith("last=❌ Quit PelveZa", lines[2].TrimEnd());
            // Twelve charms match the built-in table and five categories match Library.Load, since
            // the fresh folder has no user charms.
            Assert.StartsWith("charms=12 cats=5 ropes=11 frames=5", lines[3]);
        }

        [Fact]
        public void SnapshotWritesTheSampleSheet()
        {
            string sheet = Path.Combine(dir, "sheet.png");
            Exe("--snapshot \"" + sheet + "\"");
            using (Bitmap b = new Bitmap(sheet)) Assert.Equal(new Size(1300, 990), b.Size);
        }
    }
}
