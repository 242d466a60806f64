/*
 * Checks the rules the jobs rest on, each starting from the Fresh base: settings defaults and
 * recovery, the charm library and its diya fallback, thumbnail tinting, made-charm names, photo
 * sizing, the charm limit, and the rope's length when dragged.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PelveZa.Tests
{
    /// The rules the jobs rest on: texts, saved settings, the charm library, names and the rope.
    public class RuleTests : Fresh
    {
        [Fact]
        public void TextsFollowTheLanguage()
        {
            string lang = L.Lang;
            L.Lang = "hi"; Assert.Equal("आवाज़", L.T("आवाज़", "Sound"));
            L.Lang = "en"; Assert.Equal("Sound", L.T("आवाज़", "Sound"));
            L.Lang = "hien";
            Assert.Equal("आवाज़ / Sound", L.T("आवाज़", "Sound"));
            Assert.Equal("Charm ", L.T("Charm ", "Charm "));
            // Puts back the value read at the start.
            L.Lang = lang;
        }

        /// <summary>
        /// No file gives one default charm, and a truncated file falls back the same way. A file
        /// saved with an empty list keeps its language but gains one default charm.
        /// </summary>
        [Fact]
        public void SettingsComeBackAsDefaultsWhenMissingUnreadableOrWithoutCharms()
        {
            CharmCfg c = Settings.Load().Charms.Single();
            Assert.Equal(new object[] { "diya", "moli", "none", "asli", 1f, 150, 0.85f, 0 },
                new object[] { c.Id, c.Rope, c.Frame, c.Tint, c.Size, c.RopeLen, c.X, c.Monitor });
            File.WriteAllText(Path.Combine(dir, "settings.xml"), "<Settings><Lang>");
            Assert.Equal("diya", Settings.Load().Charms.Single().Id);
            new Settings { Lang = "en", Charms = new System.Collections.Generic.List<CharmCfg>() }.Save();
            Settings s = Settings.Load();
            Assert.Equal("en", s.Lang);
            Assert.Single(s.Charms);
        }

        /// <summary>
        /// A 30 × 10 user file is listed as my:Raju in the my category and read back at its own
        /// size; after it is deleted, both it and an unknown id draw the diya.
        /// </summary>
        [Fact]
        public void LibraryListsMyCharmsAndFallsBackToTheDiya()
        {
            Directory.CreateDirectory(Program.MyCharmsDir);
            using (Bitmap b = new Bitmap(30, 10)) b.Save(Path.Combine(Program.MyCharmsDir, "Raju.png"));
            Library.Load();
            Assert.Equal(new[] { "puja", "raksha", "desh", "mazedar", "my" }, Library.Cats.Select(c => c.Id));
            Assert.Equal("my", Library.Find("my:Raju").Cat);
            Assert.Null(Library.Find("nosuch"));
            using (Bitmap b = Library.Image("my:Raju")) Assert.Equal(new Size(30, 10), b.Size);
            File.Delete(Path.Combine(Program.MyCharmsDir, "Raju.png"));
            using (Bitmap diya = Library.Image("diya"), gone = Library.Image("my:Raju"), unknown = Library.Image("nosuch"))
            {
                Assert.Equal(diya.GetPixel(64, 64), gone.GetPixel(64, 64));
                Assert.Equal(diya.GetPixel(64, 64), unknown.GetPixel(64, 64));
            }
        }

        /// <summary>
        /// The untinted thumbnail's middle pixel must equal the source image's pixel at (64, 64),
        /// while the neela tint must come out with more blue than red there.
        /// </summary>
        [Fact]
        public void OriginalColourThumbIsNotTinted()
        {
            Library.Load();
            using (Bitmap img = Library.Image("dil"), asli = Library.Thumb("dil", "asli"), neela = Library.Thumb("dil", "neela"))
            {
                Assert.Equal(img.GetPixel(64, 64), asli.GetPixel(24, 24));
                Color blue = neela.GetPixel(24, 24);
                Assert.True(blue.B > blue.R);
            }
        }

        [Fact]
        public void MadeCharmNamesAreSafeShortAndTimed()
        {
            // SafeName is private and static, so it is reached through reflection.
            Func<string, string> safe = s => (string)typeof(LatkanApp).GetMethod("SafeName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { s });
            // Separators are dropped and six digits appended; input with nothing left becomes
            // charm, and 50 characters are cut to 40.
            Assert.Matches(@"^ab_\d{6}$", safe("a/;b|"));
            Assert.Matches(@"^charm_\d{6}$", safe(" ;| "));
            Assert.Matches(@"^x{40}_\d{6}$", safe(new string('x', 50)));
        }

        [Fact]
        public void PlainPhotoKeepsItsShape()
        {
            string photo = Path.Combine(dir, "logo.png");
            using (Bitmap b = new Bitmap(300, 200)) b.Save(photo);
            // A plain 300 × 200 photo keeps its 3:2 shape, with the longer side at 240.
            using (Bitmap c = TextCharm.FromPhoto(photo, false)) Assert.Equal(new Size(240, 160), c.Size);
        }

        [Fact]
        public void NewCharmAtTheLimitReplacesTheFirstEvenOnYes()
        {
            // With six charms already at the limit, a new one replaces the first even when the
            // answer is Yes.
            Start(Enumerable.Range(0, 6).Select(i => new CharmCfg()).ToArray());
            using (Answer("Yes")) Call(app, "UseNewCharm", "om");
            Assert.Equal(6, Wins.Count);
            Assert.Equal("om", Settings.Load().Charms[0].Id);
        }

        [Fact]
        public void UnknownScreenHangsOnThePrimaryAndTheRopeNeverStretches()
        {
            // Monitor 9 does not exist, so the charm hangs on the primary screen, centred for X
            // 0.5.
            Start(new CharmCfg { Monitor = 9, X = 0.5f });
            CharmWindow w = Wins[0];
            Rectangle s = Screen.PrimaryScreen.Bounds;
            Assert.InRange(w.Left + w.Width / 2 - (s.Left + s.Width / 2), -1, 1);
            Steps(w, 200);
            Cursor.Position = Point.Round(End(w));
            // The grab starts 20 px below the end and is pulled to the bottom edge; the rope must
            // stay between 140 and 150 scaled pixels instead of stretching.
            Call(w, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, Cursor.Position.X - w.Left, Cursor.Position.Y + 20 - w.Top, 0));
            Cursor.Position = new Point(Cursor.Position.X, s.Bottom - 1);
            Steps(w, 20);
            Call(w, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Assert.InRange(End(w).Y - w.Top, 140 * Program.Dpi, 150 * Program.Dpi + 0.5f);
        }
    }
}
