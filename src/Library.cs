/*
 * Keeps the charm catalogue: a fixed list of categories, the built-in charms from the table below,
 * and any PNG files in the user's charm folder, all rebuilt by Load. Find looks an id up in that
 * list, and Image turns an id into a file, using the diya art whenever the id is unknown or its
 * file has gone. Fitted scales that image into a square box with an optional tint, and Thumb
 * centres a fitted copy on a 48 × 48 canvas for the menus. Until Load runs, the charm list is
 * empty, so every id resolves to the diya.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace PelveZa
{
    class CatInfo { public string Id, Hi, En; }
    class CharmInfo { public string Id, Cat, Hi, En; }

    /// The built-in charms (art/ID.png beside the exe) and the user's own (my-charms/NAME.png).
    static class Library
    {
        /// <summary>
        /// Load assigns new lists rather than clearing these, so a reference taken before a reload
        /// keeps the old contents.
        /// </summary>
        public static List<CatInfo> Cats = new List<CatInfo>();
        public static List<CharmInfo> Charms = new List<CharmInfo>();

        // id, category, Hindi, English
        static readonly string[][] BuiltIn = {
            new[]{"diya","puja","दीया","Diya lamp"},
            new[]{"om","puja","ॐ","Om"},
            new[]{"swastik","puja","स्वस्तिक","Swastik"},
            new[]{"ghanti","puja","घंटी","Temple bell"},
            new[]{"maa","puja","माँ","Maa"},
            new[]{"nazar","raksha","नज़र बट्टू","Evil-eye charm"},
            new[]{"nimbumirchi","raksha","नींबू-मिर्ची","Lemon & chillies"},
            new[]{"tiranga","desh","तिरंगा","Tricolour"},
            new[]{"jaihind","desh","जय हिंद","Jai Hind"},
            new[]{"mor","mazedar","मोर","Peacock"},
            new[]{"dil","mazedar","दिल","Heart"},
            new[]{"chai","mazedar","चाय","Chai"}
        };

        public static void Load()
        {
            // The "my" category is always listed, even when the user folder holds nothing.
            Cats = new List<CatInfo> {
                new CatInfo { Id = "puja", Hi = "पूजा-पाठ", En = "Devotional" },
                new CatInfo { Id = "raksha", Hi = "नज़र से रक्षा", En = "Protection" },
                new CatInfo { Id = "desh", Hi = "देश", En = "Country" },
                new CatInfo { Id = "mazedar", Hi = "मज़ेदार", En = "Fun" },
                new CatInfo { Id = "my", Hi = "मेरे charms", En = "My charms" } };
            Charms = new List<CharmInfo>();
            foreach (string[] b in BuiltIn) Charms.Add(new CharmInfo { Id = b[0], Cat = b[1], Hi = b[2], En = b[3] });
            // Without the folder, only the twelve built-ins are listed.
            if (Directory.Exists(Program.MyCharmsDir))
                foreach (string f in Directory.GetFiles(Program.MyCharmsDir, "*.png"))
                {
                    string nm = Path.GetFileNameWithoutExtension(f);
                    // The "my:" prefix is what tells FileOf to look in the user folder; the file
                    // name serves as both labels.
                    Charms.Add(new CharmInfo { Id = "my:" + nm, Cat = "my", Hi = nm, En = nm });
                }
        }

        public static CharmInfo Find(string id)
        {
            // Returns the first match, or null for an unknown id.
            return Charms.Find(c => c.Id == id);
        }

        static string FileOf(string id)
        {
            // Example: "my:Raju" gives MyCharmsDir/Raju.png, while "om" gives ExeDir/art/om.png.
            return id.StartsWith("my:") ? Path.Combine(Program.MyCharmsDir, id.Substring(3) + ".png")
                                        : Path.Combine(Program.ExeDir, "art", id + ".png");
        }

        public static Bitmap Image(string id)
        {
            // A deleted my: file, or a saved id this version doesn't know, hangs as the diya.
            string file = Find(id) != null ? FileOf(id) : null;
            if (file == null || !File.Exists(file)) file = FileOf("diya");
            // Read through memory so the file is not kept locked and can be replaced or deleted.
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(file)))
            using (Bitmap b = new Bitmap(ms))
                return new Bitmap(b);
        }

        /// The charm fitted into a max × max box, tinted unless "asli" (TintMatrix would turn it grey).
        internal static Bitmap Fitted(string id, float max, string tint)
        {
            using (Bitmap src = Image(id))
            {
                // Scales by the longer side: a 200 × 100 source in a 48 box gives fit 0.24 and a
                // 48 × 24 result.
                float fit = max / Math.Max(src.Width, src.Height);
                // The cast truncates, and Math.Max keeps a very thin source at least one pixel
                // wide or high.
                Bitmap o = new Bitmap(Math.Max(1, (int)(src.Width * fit)), Math.Max(1, (int)(src.Height * fit)), PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(o))
                using (ImageAttributes ia = new ImageAttributes())
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    // With no matrix set, the attributes draw the source colours unchanged.
                    if (tint != "asli") ia.SetColorMatrix(Styles.TintMatrix(tint));
                    g.DrawImage(src, new Rectangle(0, 0, o.Width, o.Height), 0, 0, src.Width, src.Height, GraphicsUnit.Pixel, ia);
                }
                // The caller owns the returned bitmap and must dispose it.
                return o;
            }
        }

        public static Bitmap Thumb(string id) { return Thumb(id, "asli"); }

        // Square, because the menus stretch an image to their square ImageScalingSize.
        public static Bitmap Thumb(string id, string tint)
        {
            // A new 32-bit ARGB bitmap starts fully transparent, so the padding around the fitted
            // image stays clear.
            Bitmap t = new Bitmap(48, 48, PixelFormat.Format32bppArgb);
            // Centres the fitted image: a 48 × 24 one is drawn at (0, 12).
            using (Bitmap f = Fitted(id, 48, tint))
            using (Graphics g = Graphics.FromImage(t))
                g.DrawImage(f, (48 - f.Width) / 2, (48 - f.Height) / 2, f.Width, f.Height);
            return t;
        }
    }
}
