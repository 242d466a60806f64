/*
 * Runs the app from the notification area: one window per saved charm, shared settings, and
 * right-click menus that change them. The constructor loads settings, language and the charm
 * library, creates the tray icon, and opens a window for each stored CharmCfg. Two UI timers drive
 * the animation and keep the windows on top. Every menu is rebuilt from current state on each
 * open. Each menu action edits a window's Cfg or the shared Settings, then calls Rebuild and Save
 * so the window and the saved file stay in step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PelveZa
{
    // ===================================================================
    //  Application
    // ===================================================================
    class LatkanApp : ApplicationContext
    {
        /// <summary>
        /// Shared settings that every menu action writes and saves; each CharmWindow holds one of
        /// the CharmCfg objects in S.Charms.
        /// </summary>
        public Settings S;
        /// <summary>
        /// timer drives the animation; topTimer re-raises the windows; tray owns the menus.
        /// </summary>
        NotifyIcon tray; Timer timer, topTimer;
        /// <summary>
        /// Open charm windows, in S.Charms order at startup; index 0 is the "first charm" that
        /// UseNewCharm replaces.
        /// </summary>
        List<CharmWindow> wins = new List<CharmWindow>();
        /// <summary>
        /// Upper limit checked by both AddCharm and the enabled state of the "Hang one more charm"
        /// item.
        /// </summary>
        const int MAX_CHARMS = 6;
        /// <summary>
        /// Per-user Run key under HKCU, read by IsStartup and written by SetStartup.
        /// </summary>
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public LatkanApp()
        {
            // The user folder must exist before Settings.Load and before the welcome marker file
            // is written.
            Directory.CreateDirectory(Program.UserDir);
            S = Settings.Load();
            // L.Lang is set before any text is built, so the balloon and menus use the saved
            // language.
            L.Lang = S.Lang;
            Library.Load();

            tray = new NotifyIcon();
            // The library image is scaled to 32×32 for the tray icon; if anything throws, the
            // stock application icon is used.
            try { tray.Icon = Icon.FromHandle(new Bitmap(Library.Image("diya"), 32, 32).GetHicon()); }
            catch { tray.Icon = SystemIcons.Application; }
            tray.Text = "PelveZa v1.1.0";
            tray.Visible = true;
            // Both left and right clicks open the same full menu.
            tray.MouseUp += (s, e) => { if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right) ShowTrayMenu(); };

            // One window per saved charm; AddWindow leaves them hidden if S.Hidden was saved as
            // true.
            foreach (CharmCfg c in S.Charms) AddWindow(c);

            // Every 15 ms each window advances one animation step; WinForms timers tick on the UI
            // thread, so Step needs no locking.
            timer = new Timer { Interval = 15 }; // स्मूथ एनिमेशन के लिए
            timer.Tick += delegate { foreach (CharmWindow w in wins) w.Step(); };
            timer.Start();

            topTimer = new Timer { Interval = 4000 }; // कुछ और आने पर charm पीछे न रह जाए
            // Skipped while hidden so that KeepTop does not touch windows the user has hidden.
            topTimer.Tick += delegate { if (!S.Hidden) foreach (CharmWindow w in wins) w.KeepTop(); };
            topTimer.Start();
            // When the display settings change, every window is rebuilt, hidden ones included.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += delegate { foreach (CharmWindow w in wins) w.Rebuild(); };

            // The marker file is written before the balloon is shown, so the tip appears only on
            // the first run for this user folder.
            if (!File.Exists(Path.Combine(Program.UserDir, "welcome-shown.txt")))
            {
                File.WriteAllText(Path.Combine(Program.UserDir, "welcome-shown.txt"), "1.1.0");
                tray.ShowBalloonTip(6000, "PelveZa v1.1.0",
                    L.T("charm को माउस से पकड़कर झुलाएँ। Right-click = सारे options।",
                        "Grab the charm and swing it. Right-click = all options."),
                    ToolTipIcon.Info);
            }
        }

        /// <summary>
        /// Registers the window before showing it, so the timers include it from the next tick.
        /// </summary>
        void AddWindow(CharmCfg c)
        {
            CharmWindow w = new CharmWindow(this, c);
            wins.Add(w);
            if (!S.Hidden) w.Show();
        }

        ContextMenuStrip NewMenu()
        {
            Font f = new Font("Nirmala UI", 10.5f);
            // The image size is 26 px scaled by Program.Dpi, so thumbnails keep their size at high
            // DPI.
            ContextMenuStrip m = new ContextMenuStrip { ImageScalingSize = new Size((int)(26 * Program.Dpi), (int)(26 * Program.Dpi)), Font = f };
            // Every open builds a fresh menu, so a closed one is freed with its font. Closed is
            // raised before the clicked item's handler runs, so the dispose is posted, not done here.
            m.Closed += delegate { m.BeginInvoke((MethodInvoker)delegate { m.Dispose(); f.Dispose(); }); };
            return m;
        }

        /// <summary>
        /// A null click gives an item with no handler, used for headers and submenu parents.
        /// </summary>
        ToolStripMenuItem Item(string text, EventHandler click)
        {
            ToolStripMenuItem it = new ToolStripMenuItem(text);
            if (click != null) it.Click += click;
            return it;
        }

        // ---------------- tray right-click: charms का पूरा control -----
        void ShowTrayMenu()
        {
            ContextMenuStrip m = NewMenu();

            // A disabled title row, not clickable.
            ToolStripMenuItem head = Item("🪔 PelveZa  v1.1.0", null); head.Enabled = false;
            m.Items.Add(head);
            m.Items.Add(new ToolStripSeparator());

            // One entry per window, numbered from 1; each opens that charm's full submenu. An
            // unknown id gives an empty name.
            for (int i = 0; i < wins.Count; i++)
            {
                CharmWindow w = wins[i];
                CharmInfo ci = Library.Find(w.Cfg.Id);
                ToolStripMenuItem one = Item((L.T("Charm ", "Charm ") + (i + 1)) + ": " + (ci == null ? "" : L.T(ci.Hi, ci.En)), null);
                one.Image = Library.Thumb(w.Cfg.Id);
                FillCharmMenu(one.DropDownItems, w);
                m.Items.Add(one);
            }

            m.Items.Add(new ToolStripSeparator());
            AddGlobal(m.Items);
            m.Show(Cursor.Position);
        }

        // ---------------- एक charm की पूरी menu (सबमेन्यू के साथ) -
        public void ShowCharmMenu(CharmWindow w, Point at)
        {
            ContextMenuStrip m = NewMenu();
            CharmInfo ci = Library.Find(w.Cfg.Id);
            ToolStripMenuItem head = Item((ci == null ? "" : L.T(ci.Hi, ci.En)) + "   ·   PelveZa v1.1.0", null);
            head.Image = Library.Thumb(w.Cfg.Id);
            head.Enabled = false;
            m.Items.Add(head);
            m.Items.Add(new ToolStripSeparator());
            FillCharmMenu(m.Items, w);
            m.Items.Add(new ToolStripSeparator());
            AddGlobal(m.Items);
            m.Show(at);
        }

        /// <summary>
        /// Adds the per-charm submenus to items. Each handler captures w, changes one field of
        /// w.Cfg, then rebuilds and saves. The check marks show w.Cfg's state when the menu was
        /// built.
        /// </summary>
        void FillCharmMenu(ToolStripItemCollection items, CharmWindow w)
        {
            // --- charm बदलें (category → किसी भी photo पर जाकर चुनें) ---
            ToolStripMenuItem change = Item("🔄 " + L.T("charm बदलें", "Change charm"), null);
            // Library.Charms is filtered per category, so a charm whose Cat matches no CatInfo is
            // not listed.
            foreach (CatInfo cat in Library.Cats)
            {
                ToolStripMenuItem c = Item(L.T(cat.Hi, cat.En), null);
                // shown decides between a disabled placeholder row for an empty category and a
                // thumbnail taken from its first charm.
                int shown = 0;
                foreach (CharmInfo ch in Library.Charms)
                {
                    if (ch.Cat != cat.Id) continue;
                    shown++;
                    ToolStripMenuItem it = Item(L.T(ch.Hi, ch.En), delegate { w.Cfg.Id = ch.Id; w.Rebuild(); S.Save(); });
                    it.Image = Library.Thumb(ch.Id);
                    it.Checked = ch.Id == w.Cfg.Id;
                    c.DropDownItems.Add(it);
                }
                if (shown == 0) { ToolStripMenuItem none = Item(L.T("(अभी खाली — 📷 फ़ोटो या ✍\uFE0F नाम से बनाएँ)", "(empty — make one from 📷 photo or ✍\uFE0F text)"), null); none.Enabled = false; c.DropDownItems.Add(none); }
                else c.Image = Library.Thumb(FirstOf(cat.Id));
                change.DropDownItems.Add(c);
            }
            items.Add(change);

            // --- शक्ल / धागा / फ़्रेम / रंग / आकार ---
            ToolStripMenuItem sRope = Item("🧵 " + L.T("धागा / चेन", "Rope style"), null);
            foreach (string[] s in Styles.Ropes)
            {
                // Each Styles row is {id, Hindi label, English label}; id is copied into a local
                // so each handler keeps its own value.
                string id = s[0];
                ToolStripMenuItem it = Item(L.T(s[1], s[2]), delegate { w.Cfg.Rope = id; w.Rebuild(); S.Save(); });
                it.Checked = w.Cfg.Rope == id;
                sRope.DropDownItems.Add(it);
            }
            items.Add(sRope);

            ToolStripMenuItem sFrame = Item("🖼\uFE0F " + L.T("फ़्रेम", "Frame"), null);
            foreach (string[] s in Styles.Frames)
            {
                string id = s[0];
                ToolStripMenuItem it = Item(L.T(s[1], s[2]), delegate { w.Cfg.Frame = id; w.Rebuild(); S.Save(); });
                it.Checked = w.Cfg.Frame == id;
                sFrame.DropDownItems.Add(it);
            }
            items.Add(sFrame);

            ToolStripMenuItem sTint = Item("🎨 " + L.T("रंग बदलें", "Change colour"), null);
            foreach (string[] s in Styles.Tints)
            {
                string id = s[0];
                ToolStripMenuItem it = Item(L.T(s[1], s[2]), delegate { w.Cfg.Tint = id; w.Rebuild(); S.Save(); });
                // Each colour item's image comes from Library.Thumb with the current charm id and
                // that tint id.
                it.Image = Library.Thumb(w.Cfg.Id, id);
                it.Checked = w.Cfg.Tint == id;
                sTint.DropDownItems.Add(it);
            }
            items.Add(sTint);

            ToolStripMenuItem sSize = Item("📏 " + L.T("आकार", "Size"), null);
            // Scale factors for the charm; for example 0.50 shows "50%" and 2.50 shows "250%".
            foreach (float sc in new float[] { 0.50f, 0.70f, 0.85f, 1.00f, 1.30f, 1.60f, 2.00f, 2.50f })
            {
                ToolStripMenuItem it = Item(((int)(sc * 100)) + "%", delegate { w.Cfg.Size = sc; w.Rebuild(); S.Save(); });
                // Float comparison within 0.01, so a saved size that differs only by rounding
                // still shows its check mark.
                it.Checked = Math.Abs(w.Cfg.Size - sc) < 0.01f;
                sSize.DropDownItems.Add(it);
            }
            items.Add(sSize);

            // --- धागे की लंबाई / जगह / स्क्रीन ---
            ToolStripMenuItem sLen = Item("↕\uFE0F " + L.T("धागे की लंबाई", "Rope length"), null);
            // Rope lengths, matched index for index with lnames. The check uses exact equality, so
            // a length not in this list shows no check.
            int[] lens = { 60, 100, 150, 220, 320, 450 };
            string[][] lnames = new string[][] {
                new string[] {"बहुत छोटी","Very short"}, new string[] {"छोटी","Short"}, new string[] {"मध्यम","Medium"},
                new string[] {"लंबी","Long"}, new string[] {"बहुत लंबी","Very long"}, new string[] {"सबसे लंबी","Longest"} };
            for (int k = 0; k < lens.Length; k++)
            {
                // for-loop counters are shared across iterations, so v copies the value; otherwise
                // every handler would see lens.Length.
                int v = lens[k];
                ToolStripMenuItem it = Item(L.T(lnames[k][0], lnames[k][1]), delegate { w.Cfg.RopeLen = v; w.Rebuild(); S.Save(); });
                it.Checked = w.Cfg.RopeLen == v;
                sLen.DropDownItems.Add(it);
            }
            items.Add(sLen);

            ToolStripMenuItem sPos = Item("📍 " + L.T("जगह (बाएँ ↔ दाएँ)", "Position (left ↔ right)"), null);
            // Horizontal position as a fraction of the screen width, paired with xnames. After a
            // Ctrl-drag to a free spot, usually no entry is checked.
            float[] xs = { 0.04f, 0.15f, 0.30f, 0.50f, 0.70f, 0.85f, 0.96f };
            string[][] xnames = new string[][] {
                new string[] {"एकदम बाएँ","Far left"}, new string[] {"बाएँ","Left"}, new string[] {"बीच से बाएँ","Left of centre"},
                new string[] {"बीच में","Centre"}, new string[] {"बीच से दाएँ","Right of centre"}, new string[] {"दाएँ","Right"}, new string[] {"एकदम दाएँ","Far right"} };
            for (int k = 0; k < xs.Length; k++)
            {
                float v = xs[k];
                ToolStripMenuItem it = Item(L.T(xnames[k][0], xnames[k][1]), delegate { w.Cfg.X = v; w.Rebuild(); S.Save(); });
                it.Checked = Math.Abs(w.Cfg.X - v) < 0.01f;
                sPos.DropDownItems.Add(it);
            }
            // Disabled row; it only tells the user about Ctrl-drag.
            ToolStripMenuItem hint = Item("💡 " + L.T("Ctrl दबाकर खींचें = कहीं भी रखें", "Ctrl + drag = place anywhere"), null); hint.Enabled = false;
            sPos.DropDownItems.Add(new ToolStripSeparator());
            sPos.DropDownItems.Add(hint);
            items.Add(sPos);

            Screen[] scrs = Screen.AllScreens;
            // The screen submenu appears only with two or more monitors; w.Cfg.Monitor stores the
            // index in Screen.AllScreens.
            if (scrs.Length > 1)
            {
                ToolStripMenuItem sScr = Item("🖥\uFE0F " + L.T("कौन-सी स्क्रीन", "Which screen"), null);
                for (int i = 0; i < scrs.Length; i++)
                {
                    // Copied out of the loop counter for the same reason as v above.
                    int idx = i;
                    ToolStripMenuItem it = Item(L.T("स्क्रीन ", "Screen ") + (i + 1) + (scrs[i].Primary ? L.T(" (मुख्य)", " (main)") : "") + "  " + scrs[i].Bounds.Width + "×" + scrs[i].Bounds.Height,
                        delegate { w.Cfg.Monitor = idx; w.Rebuild(); S.Save(); });
                    it.Checked = w.Cfg.Monitor == i;
                    sScr.DropDownItems.Add(it);
                }
                items.Add(sScr);
            }

            // The push is 30 scaled by Program.Dpi, so it feels the same at any scaling.
            items.Add(Item("👋 " + L.T("ज़ोर से झुलाएँ", "Give it a swing"), delegate { w.Nudge(30 * Program.Dpi, 0); }));
            items.Add(Item("🕷\uFE0F " + L.T("ऊपर से फिर उतरे", "Drop down again"), delegate { w.Rebuild(); }));
            // Remove is offered only when more than one window is open, so this menu can never
            // remove the last charm.
            if (wins.Count > 1)
                items.Add(Item("🗑\uFE0F " + L.T("यह charm हटाएँ", "Remove this charm"), delegate
                {
                    // The window and its config are taken out of both lists before closing, so the
                    // timers and the next Save no longer include it.
                    wins.Remove(w); S.Charms.Remove(w.Cfg); w.Close(); w.Dispose(); S.Save();
                }));
        }

        string FirstOf(string cat)
        {
            foreach (CharmInfo c in Library.Charms) if (c.Cat == cat) return c.Id;
            return "diya";
        }

        /// <summary>
        /// Items that act on the app rather than on one charm, added at the end of both menus.
        /// </summary>
        void AddGlobal(ToolStripItemCollection items)
        {
            ToolStripMenuItem add = Item("➕ " + L.T("एक और charm लटकाएँ", "Hang one more charm"), delegate { AddCharm(null); });
            // Disabled at MAX_CHARMS; AddCharm checks the limit again.
            add.Enabled = wins.Count < MAX_CHARMS;
            items.Add(add);
            items.Add(Item("📷 " + L.T("अपनी फ़ोटो / logo से charm", "Charm from your photo / logo"), delegate { MakePhotoCharm(); }));
            items.Add(Item("✍\uFE0F " + L.T("नाम / शब्द से charm", "Charm from a name / word"), delegate { MakeTextCharm(); }));

            // Toggles the shared flag; S.Breeze is only saved here.
            ToolStripMenuItem brz = Item("🌬\uFE0F " + L.T("हल्की हवा (धीरे-धीरे झूले)", "Gentle breeze"), delegate { S.Breeze = !S.Breeze; S.Save(); });
            brz.Checked = S.Breeze;
            items.Add(brz);

            ToolStripMenuItem snd = Item("🔔 " + L.T("आवाज़", "Sound"), null);
            string[][] snds = new string[][] {
                new string[] {"bell","मंदिर की घंटी","Temple bell"}, new string[] {"ghungroo","घुँघरू","Ghungroo"}, new string[] {"off","बंद","Off" } };
            foreach (string[] s in snds)
            {
                string v = s[0];
                // Choosing a sound saves it and plays it once as a preview, "off" included.
                ToolStripMenuItem it = Item(L.T(s[1], s[2]), delegate { S.Sound = v; S.Save(); Sounds.Play(v); });
                it.Checked = S.Sound == v;
                snd.DropDownItems.Add(it);
            }
            items.Add(snd);

            // The label shows the opposite of the current state when the menu is built, since each
            // open makes a new menu.
            items.Add(Item(S.Hidden ? "👁\uFE0F " + L.T("charms दिखाएँ", "Show charms") : "🙈 " + L.T("charms छिपाएँ (थोड़ी देर)", "Hide charms for now"),
                delegate
                {
                    S.Hidden = !S.Hidden; S.Save();
                    // On show, each window is also rebuilt after Show.
                    foreach (CharmWindow w in wins) { if (S.Hidden) w.Hide(); else { w.Show(); w.Rebuild(); } }
                }));

            // The registry is read when the menu is built and again on click, so the toggle
            // follows the real Run value.
            ToolStripMenuItem start = Item("🚀 " + L.T("Windows खुलते ही चालू हो", "Start with Windows"), delegate { SetStartup(!IsStartup()); });
            start.Checked = IsStartup();
            items.Add(start);

            // --- भाषा / मदद / बाहर ---
            ToolStripMenuItem lang = Item("🌐 " + L.T("भाषा", "Language"), null);
            string[][] langs = new string[][] { new string[] { "hi", "हिंदी" }, new string[] { "hien", "हिंदी + English" }, new string[] { "en", "English" } };
            foreach (string[] l in langs)
            {
                string v = l[0];
                // Both the saved value and the live L.Lang change; the text changes the next time
                // a menu is built.
                ToolStripMenuItem it = Item(l[1], delegate { S.Lang = v; L.Lang = v; S.Save(); });
                it.Checked = S.Lang == v;
                lang.DropDownItems.Add(it);
            }
            items.Add(lang);

            // The folder is created first so that opening it does not fail on a fresh install.
            items.Add(Item("🗂\uFE0F " + L.T("मेरे charms का folder खोलें", "Open my charms folder"),
                delegate { Directory.CreateDirectory(Program.MyCharmsDir); Open(Program.MyCharmsDir); }));
            items.Add(new ToolStripSeparator());
            items.Add(Item("📖 " + L.T("User Guide (मदद)", "User Guide"), delegate { Open(Path.Combine(Program.ExeDir, "guide.html")); }));
            items.Add(Item("💬 " + L.T("WhatsApp पर मदद", "Help on WhatsApp"), delegate { Open("https://wa.me/910000000000?text=" + Uri.EscapeDataString("PelveZa v1.1.0 - मदद चाहिए")); }));
            items.Add(Item("🌟 " + L.T("CyratraMoney के और apps", "More CyratraMoney apps"), delegate { Open("https://apps.example/my-apps.php"); }));
            items.Add(new ToolStripSeparator());
            items.Add(Item("❌ " + L.T("PelveZa बंद करें", "Quit PelveZa"), delegate { Quit(); }));
        }

        // ---------------- नया charm लगाना ------------------------
        void AddCharm(string id)
        {
            // Silently does nothing at the limit.
            if (wins.Count >= MAX_CHARMS) return;
            // Copies the last window's config so the new charm keeps its style; with no windows it
            // uses defaults.
            CharmCfg c = wins.Count > 0 ? wins[wins.Count - 1].Cfg.Clone() : new CharmCfg();
            // Moves 0.12 toward the centre, e.g. 0.70 → 0.58 and 0.30 → 0.42; exactly 0.5 goes to
            // 0.62.
            c.X = c.X > 0.5f ? c.X - 0.12f : c.X + 0.12f;
            // Switches between 150 and 220: 150 → 220, any other length → 150, so neighbouring
            // charms hang at different heights.
            c.RopeLen = (c.RopeLen == 150) ? 220 : 150;
            // A null id picks one of the listed built-in ids at random.
            if (id != null) c.Id = id;
            else { string[] ids = { "nazar", "nimbumirchi", "ghanti", "om", "mor", "tiranga", "dil", "chai" }; c.Id = ids[new Random().Next(ids.Length)]; }
            S.Charms.Add(c); S.Save();
            // Adding a charm while hidden shows the existing windows again, so the new one is not
            // the only one visible.
            if (S.Hidden) { S.Hidden = false; foreach (CharmWindow w in wins) w.Show(); }
            AddWindow(c);
        }

        void MakePhotoCharm()
        {
            // The dialog is disposed at the end of the using, after the charm is saved or the
            // choice is cancelled.
            using (OpenFileDialog d = new OpenFileDialog())
            {
                d.Title = L.T("फ़ोटो / logo चुनें", "Choose a photo / logo");
                d.Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.webp";
                if (d.ShowDialog() != DialogResult.OK) return;
                DialogResult r = MessageBox.Show(
                    L.T("फ़ोटो को सोने के गोल फ़्रेम में काटें?\n\nहाँ = गोल फ़ोटो (चेहरे के लिए अच्छा)\nनहीं = जैसी है वैसी (transparent PNG / logo के लिए)",
                        "Cut the photo into a round gold frame?\n\nYes = round photo (good for faces)\nNo = keep as is (for transparent PNG / logos)"),
                    "PelveZa", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                // Yes = round gold frame, No = image as is, Cancel = stop before anything is
                // written.
                if (r == DialogResult.Cancel) return;
                try
                {
                    using (Bitmap b = TextCharm.FromPhoto(d.FileName, r == DialogResult.Yes))
                    {
                        Directory.CreateDirectory(Program.MyCharmsDir);
                        // Any failure in loading, converting or saving goes to the catch and is
                        // shown as a message.
                        string nm = SafeName(Path.GetFileNameWithoutExtension(d.FileName));
                        string file = Path.Combine(Program.MyCharmsDir, nm + ".png");
                        b.Save(file, System.Drawing.Imaging.ImageFormat.Png);
                        UseNewCharm("my:" + nm);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(L.T("यह फ़ोटो नहीं खुली: ", "Could not open this photo: ") + ex.Message, "PelveZa");
                }
            }
        }

        void MakeTextCharm()
        {
            using (TextDialog d = new TextDialog())
            {
                // Blank or whitespace-only text is treated like Cancel.
                if (d.ShowDialog() != DialogResult.OK || d.Value.Trim().Length == 0) return;
                using (Bitmap b = TextCharm.Make(d.Value.Trim(), d.Chosen))
                {
                    Directory.CreateDirectory(Program.MyCharmsDir);
                    // The file name comes from the trimmed text; the id is "my:" plus that name
                    // without ".png".
                    string nm = SafeName(d.Value.Trim());
                    string file = Path.Combine(Program.MyCharmsDir, nm + ".png");
                    b.Save(file, System.Drawing.Imaging.ImageFormat.Png);
                    UseNewCharm("my:" + nm);
                }
            }
        }

        void UseNewCharm(string id)
        {
            // Reloading picks up the PNG just written, so Find and Thumb know the new id.
            Library.Load(); // तुरंत थम्बनेल में दिखे
            // With no windows open there is nothing to replace, so the charm is always added.
            if (wins.Count == 0) { AddCharm(id); return; }
            DialogResult q = MessageBox.Show(
                L.T("नया charm तैयार! ✅\n\nहाँ = एक और धागे पर अलग से लटकाएँ\nनहीं = पहले वाले charm की जगह लगाएँ",
                    "Your new charm is ready! ✅\n\nYes = hang it on a new rope\nNo = replace the first charm"),
                "PelveZa", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
            // If Yes is chosen but the limit is reached, the code falls through and replaces the
            // first charm.
            if (q == DialogResult.Yes && wins.Count < MAX_CHARMS) { AddCharm(id); return; }
            wins[0].Cfg.Id = id; wins[0].Rebuild(); S.Save();
        }

        /// <summary>
        /// Builds a file name from any text by dropping invalid file-name characters plus ';' and
        /// '|'.
        /// </summary>
        static string SafeName(string s)
        {
            StringBuilder b = new StringBuilder();
            foreach (char c in s) if (Array.IndexOf(Path.GetInvalidFileNameChars(), c) < 0 && c != ';' && c != '|') b.Append(c);
            string r = b.ToString().Trim();
            // Text made only of dropped characters becomes "charm".
            if (r.Length == 0) r = "charm";
            if (r.Length > 40) r = r.Substring(0, 40);
            // A time suffix keeps names apart, e.g. "My Logo?" at 14:05:09 gives "My Logo_140509";
            // two charms with the same text saved in the same second get the same name.
            return r + "_" + DateTime.Now.ToString("HHmmss");
        }

        // ---------------- startup -------------------------------
        bool IsStartup()
        {
            // On for startup only when the Run key exists and has a "PelveZa" value; any error
            // counts as off.
            try { using (RegistryKey k = Registry.CurrentUser.OpenSubKey(RunKey)) return k != null && k.GetValue("PelveZa") != null; }
            catch { return false; }
        }

        void SetStartup(bool on)
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(RunKey, true))
                {
                    // The path is quoted so an install folder with spaces is read as one command;
                    // DeleteValue with false does not throw when the value is absent.
                    if (on) k.SetValue("PelveZa", "\"" + Application.ExecutablePath + "\"");
                    else k.DeleteValue("PelveZa", false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Shell execute lets the same call open folders, local HTML files and web addresses;
        /// failures are ignored.
        /// </summary>
        static void Open(string target)
        {
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(target) { UseShellExecute = true }); }
            catch { }
        }

        // ---------------- डेवलपर self-test ---------
        public string SelfTest()
        {
            // Builds the charm and global menus in each language, without showing them, and
            // reports item counts and the first and last labels; it needs at least one window.
            StringBuilder sb = new StringBuilder();
            string[] langsList = { "hi", "hien", "en" };
            foreach (string lg in langsList)
            {
                // L.Lang is switched for the loop and set back from S.Lang at the end.
                L.Lang = lg;
                ContextMenuStrip m = NewMenu();
                FillCharmMenu(m.Items, wins[0]);
                AddGlobal(m.Items);
                int total = 0;
                // Counts separators and disabled rows too, going into every submenu.
                Count(m.Items, ref total);
                sb.AppendLine(lg + ": top=" + m.Items.Count + " total=" + total + " first=" + m.Items[0].Text + " | last=" + m.Items[m.Items.Count - 1].Text);
                m.Dispose();
            }
            sb.AppendLine("charms=" + Library.Charms.Count + " cats=" + Library.Cats.Count + " ropes=" + Styles.Ropes.Length + " frames=" + Styles.Frames.Length);
            using (TextDialog td = new TextDialog()) sb.AppendLine("textdialog ok");
            L.Lang = S.Lang;
            return sb.ToString();
        }

        static void Count(ToolStripItemCollection items, ref int n)
        {
            foreach (ToolStripItem it in items)
            {
                n++;
                ToolStripMenuItem mi = it as ToolStripMenuItem;
                if (mi != null) Count(mi.DropDownItems, ref n);
            }
        }

        // ---------------- सब बंद -----------------------------
        public void QuitNow()
        {
            // Closes the tray and the windows without saving or ending the message loop.
            tray.Visible = false; tray.Dispose();
            foreach (CharmWindow w in wins) w.Close();
        }

        void Quit()
        {
            // Saves first, then hides the icon so it does not stay in the tray, and ExitThread
            // ends the application context's loop.
            S.Save();
            tray.Visible = false;
            foreach (CharmWindow w in wins) w.Close();
            ExitThread();
        }
    }
}
