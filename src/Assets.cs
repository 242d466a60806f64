/*
 * Draws the decorative parts of a charm with System.Drawing: ropes along a point path, round
 * frames, tint colour matrices, and charm bitmaps made from text or a photo. Styles chooses a
 * drawing branch by a string key, and its Ropes, Frames and Tints tables pair those same keys with
 * Hindi and English labels. Rope styles that place beads, links or dots get evenly spaced points
 * from Resample. TextCharm draws on a large transparent canvas, crops the result with Trim and
 * shrinks it with Fit, which may return its input unchanged or dispose it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace PelveZa
{
    /// 🎨 STYLE CATALOGUE — anything you see with these names
    ///    (ropes, frames, tints) lives here.
    static class Styles
    {
        // tints → colour filter
        public static ColorMatrix TintMatrix(string tint)
        {
            // Each tint sets per-channel multipliers for the grey level. A name not listed in the
            // switch keeps 1, 1, 1 and so gives a brightened grey; boost sets how much the grey is
            // raised before tinting.
            float r = 1f, g = 1f, b = 1f, boost = 1.35f;
            switch (tint)
            {
                case "sona": r = 1f; g = .78f; b = .25f; break;       // gold
                case "chandi": r = .92f; g = .95f; b = 1f; boost = 1.25f; break; // silver
                case "laal": r = 1f; g = .18f; b = .18f; break;
                case "gulabi": r = 1f; g = .42f; b = .75f; break;     // pink
                case "baingani": r = .62f; g = .35f; b = 1f; break;   // purple
                case "neela": r = .25f; g = .55f; b = 1f; break;
                case "hara": r = .25f; g = .85f; b = .35f; break;
                case "kesaria": r = 1f; g = .55f; b = .10f; break;    // saffron
            }
            // The grey level uses the .30/.59/.11 luminance weights raised by boost. In a
            // ColorMatrix each row is an input channel, so every output channel gets grey × tint
            // multiplier plus the 0.04 lift in the last row, and alpha passes through; GDI+ clamps
            // results to 0..1. Example, sona on a white pixel: grey = 1.35, red and green (1.35 ×
            // .78 + .04 ≈ 1.09) clamp to full, blue = 1.35 × .25 + .04 ≈ .38.
            float R = .30f * boost, G = .59f * boost, B = .11f * boost;
            return new ColorMatrix(new float[][] {
                new float[]{R*r, R*g, R*b, 0, 0},
                new float[]{G*r, G*g, G*b, 0, 0},
                new float[]{B*r, B*g, B*b, 0, 0},
                new float[]{0, 0, 0, 1, 0},
                new float[]{0.04f, 0.04f, 0.04f, 0, 1}
            });
        }

        // even spacing along any path, started from the path's FIRST point
        static List<PointF> Resample(PointF[] pts, float step)
        {
            // Places a point every step units of distance along the straight segments between pts,
            // beginning with pts[0], so pts needs at least one point. carried is the distance run
            // since the last placed point, which keeps spacing even across segment joins.
            List<PointF> spaced = new List<PointF>();
            spaced.Add(pts[0]);
            float carried = 0;
            for (int i = 1; i < pts.Length; i++)
            {
                float dx = pts[i].X - pts[i - 1].X, dy = pts[i].Y - pts[i - 1].Y;
                float len = (float)Math.Sqrt(dx * dx + dy * dy);
                // d is the distance into the current segment where the next point falls. Example
                // with step 6 and two 10-unit segments: a point lands at 6, carried becomes 4, so
                // the second segment starts with d = 2 and places points at total lengths 12 and
                // 18.
                float d = step - carried;
                while (d <= len)
                {
                    float f = d / len;
                    spaced.Add(new PointF(pts[i - 1].X + dx * f, pts[i - 1].Y + dy * f));
                    d += step;
                }
                // d - step is where the last point in this segment was placed; when none was
                // placed it equals -carried, so carried grows by the whole segment length. A
                // zero-length segment places nothing and leaves carried unchanged.
                carried = len - (d - step);
            }
            return spaced;
        }

        // 🎨 ADD A ROPE: new branch here + new entry in Ropes[] below.
        public static void DrawRope(Graphics g, PointF[] pts, string style, float s)
        {
            // s scales every pen width and spacing, so one style works at any size. Layers go
            // widest first so thinner strokes sit on top. DrawCurve draws a smooth spline through
            // pts, while beads, links and dots from Resample sit on the straight segments between
            // them.
            g.SmoothingMode = SmoothingMode.AntiAlias;
            switch (style)
            {
                case "gold": Chain(g, pts, s,
                        Color.FromArgb(255, 214, 160, 30),   // mid
                        Color.FromArgb(255, 255, 232, 140),  // glow
                        Color.FromArgb(255, 120, 80, 10));   // dark
                    break;
                case "silver": Chain(g, pts, s,
                        Color.FromArgb(255, 170, 176, 186),
                        Color.FromArgb(255, 245, 248, 252),
                        Color.FromArgb(255, 90, 96, 106));
                    break;
                // Three passes from a wide faint pen to a thin bright one build the glow from the
                // outside in.
                case "neon":
                    using (Pen p = new Pen(Color.FromArgb(40, 255, 40, 200), 14 * s))
                        g.DrawCurve(p, pts);
                    using (Pen p = new Pen(Color.FromArgb(90, 255, 60, 220), 7 * s))
                        g.DrawCurve(p, pts);
                    using (Pen p = new Pen(Color.FromArgb(255, 255, 220, 250), 2.4f * s))
                        g.DrawCurve(p, pts);
                    break;
                case "leather":
                    using (Pen p = new Pen(Color.FromArgb(255, 70, 38, 18), 6 * s))
                        g.DrawCurve(p, pts);
                    using (Pen p = new Pen(Color.FromArgb(255, 140, 84, 44), 3.6f * s))
                        g.DrawCurve(p, pts);
                    using (Pen p = new Pen(Color.FromArgb(90, 255, 220, 180), 1f * s))
                    {
                        // Short pale dashes over the brown core suggest stitching.
                        p.DashPattern = new float[] { 3, 3 };
                        g.DrawCurve(p, pts);
                    }
                    break;
                case "moti":
                    using (Pen p = new Pen(Color.FromArgb(160, 200, 200, 200), 1f * s))
                        g.DrawCurve(p, pts);
                    // Pearls of radius 4.4·s every 9·s units, just over their 8.8·s diameter, so
                    // neighbours nearly touch along the thin grey thread.
                    Beads(g, pts, 9 * s, 4.4f * s,
                          Color.FromArgb(255, 236, 232, 222),
                          Color.FromArgb(255, 255, 255, 255),
                          Color.FromArgb(255, 160, 150, 140));
                    break;
                case "rudraksha":
                    using (Pen p = new Pen(Color.FromArgb(255, 200, 30, 30), 1.4f * s))
                        g.DrawCurve(p, pts);
                    Beads(g, pts, 12 * s, 5.6f * s,
                          Color.FromArgb(255, 128, 66, 30),   // brown
                          Color.FromArgb(255, 196, 120, 70),
                          Color.FromArgb(255, 60, 28, 10));
                    break;
                case "resham":
                    using (Pen p = new Pen(Color.FromArgb(255, 20, 20, 26), 3.6f * s))
                        g.DrawCurve(p, pts);
                    using (Pen p = new Pen(Color.FromArgb(110, 180, 180, 220), 1f * s))
                        g.DrawCurve(p, pts);
                    break;
                case "rainbow":
                    Color[] rb = { Color.Red, Color.Orange, Color.Gold, Color.LimeGreen,
                                   Color.DeepSkyBlue, Color.RoyalBlue, Color.MediumOrchid };
                    // Straight pieces join points 6·s apart; i / 2 gives each colour two pieces in
                    // a row, so the seven colours repeat every fourteen pieces, 84·s units. Round
                    // caps hide the joins.
                    List<PointF> rbDots = Resample(pts, 6 * s);
                    for (int i = 1; i < rbDots.Count; i++)
                    {
                        using (Pen p = new Pen(rb[(i / 2) % rb.Length], 3.6f * s))
                        {
                            p.StartCap = LineCap.Round; p.EndCap = LineCap.Round;
                            g.DrawLine(p, rbDots[i - 1], rbDots[i]);
                        }
                    }
                    break;
                case "silk":
                    using (Pen p = new Pen(Color.FromArgb(70, 255, 255, 255), 3.2f * s))
                        g.DrawCurve(p, pts);
                    using (Pen p = new Pen(Color.FromArgb(235, 250, 252, 255), 1.1f * s))
                        g.DrawCurve(p, pts);
                    // Small dots every 26·s along the thread; index 0, the path's start, is
                    // skipped as in the other resampled styles.
                    List<PointF> web = Resample(pts, 26 * s);
                    for (int i = 1; i < web.Count; i++)
                        using (SolidBrush b = new SolidBrush(Color.FromArgb(200, 255, 255, 255)))
                            g.FillEllipse(b, web[i].X - 1.6f * s, web[i].Y - 1.6f * s, 3.2f * s, 3.2f * s);
                    break;
                case "jute":
                    using (Pen p = new Pen(Color.FromArgb(255, 150, 116, 66), 6 * s))
                        g.DrawCurve(p, pts);
                    using (Pen p = new Pen(Color.FromArgb(255, 214, 180, 120), 3 * s))
                    {
                        p.DashPattern = new float[] { 1.2f, 1.2f };
                        g.DrawCurve(p, pts);
                    }
                    break;
                // Every key not matched above, unknown ones included, draws this red thread with
                // yellow dashes.
                default:   // "moli" — red & yellow thread
                    using (Pen p = new Pen(Color.FromArgb(255, 200, 20, 30), 4.2f * s))
                        g.DrawCurve(p, pts);
                    using (Pen p = new Pen(Color.FromArgb(255, 255, 196, 0), 1.8f * s))
                    {
                        p.DashPattern = new float[] { 1.6f, 2.2f };
                        g.DrawCurve(p, pts);
                    }
                    break;
            }
        }

        // interlocking donut rings — reads as a real chain
        static void Chain(Graphics g, PointF[] pts, float s, Color mid, Color hi, Color dark)
        {
            // Links sit every 7·s units but each ellipse is 10·s long, so neighbours overlap and
            // look interlocked.
            List<PointF> links = Resample(pts, 7 * s);
            for (int i = 1; i < links.Count; i++)
            {
                PointF a = links[i - 1], b = links[i];
                // Each link is drawn around the origin after moving it to the midpoint of its pair
                // and rotating to the pair's direction in degrees; Save/Restore undoes both so
                // transforms don't pile up across links.
                float ang = (float)(Math.Atan2(b.Y - a.Y, b.X - a.X) * 180 / Math.PI);
                GraphicsState st = g.Save();
                g.TranslateTransform((a.X + b.X) / 2, (a.Y + b.Y) / 2);
                g.RotateTransform(ang);
                // Odd links are flattened to 2.4·s so they read as rings seen edge-on between the
                // wider 6·s ones.
                float rx = 10 * s, ry = (i % 2 == 0 ? 6 : 2.4f) * s;   // alternating links
                // The same ellipse is stroked dark and wide, then narrower in the mid colour on
                // top, leaving a dark outline; the arc from 200° sweeping 100° adds the shine.
                using (Pen p = new Pen(dark, 2.6f * s))
                    g.DrawEllipse(p, -rx / 2, -ry / 2, rx, ry);
                using (Pen p = new Pen(mid, 1.8f * s))
                    g.DrawEllipse(p, -rx / 2, -ry / 2, rx, ry);
                using (Pen p = new Pen(hi, 0.8f * s))
                    g.DrawArc(p, -rx / 2, -ry / 2, rx, ry, 200, 100);      // shine
                g.Restore(st);
            }
        }

        // evenly-spaced round beads, each shaded
        static void Beads(Graphics g, PointF[] pts, float step, float r,
                          Color c, Color hi, Color dark)
        {
            // Bead centres come from Resample; index 0, the path's start, gets no bead.
            List<PointF> dots = Resample(pts, step);
            for (int i = 1; i < dots.Count; i++)
            {
                PointF d = dots[i];
                using (GraphicsPath bp = new GraphicsPath())
                {
                    bp.AddEllipse(d.X - r, d.Y - r, 2 * r, 2 * r);
                    using (PathGradientBrush b = new PathGradientBrush(bp))
                    {
                        // Moving the gradient centre up-left by .35 of the radius puts the
                        // highlight off-centre, so each bead looks lit from the upper left. The
                        // 0.8 outline width is not scaled by s.
                        b.CenterPoint = new PointF(d.X - r * .35f, d.Y - r * .35f);
                        b.CenterColor = hi;
                        b.SurroundColors = new Color[] { c };
                        g.FillPath(b, bp);
                    }
                    using (Pen p = new Pen(Color.FromArgb(150, dark), 0.8f))
                        g.DrawPath(p, bp);
                }
            }
        }

        // 🎨 ADD A FRAME: new branch here + new entry in Frames[] below.
        public static void DrawFrame(Graphics g, float cx, float cy, float d, string frame)
        {
            if (frame == "none") return;
            // rc is the square holding the circle of diameter d centred on (cx, cy); "none"
            // returns above without drawing anything.
            RectangleF rc = new RectangleF(cx - d / 2, cy - d / 2, d, d);
            using (GraphicsPath gp = new GraphicsPath())
            {
                gp.AddEllipse(rc);
                Color hi, lo, edge;
                switch (frame)
                {
                    case "gold":
                        hi = Color.FromArgb(255, 255, 250, 228);
                        lo = Color.FromArgb(255, 255, 214, 120);
                        edge = Color.FromArgb(255, 200, 140, 20); break;
                    case "silver":
                        hi = Color.FromArgb(255, 255, 255, 255);
                        lo = Color.FromArgb(255, 200, 208, 220);
                        edge = Color.FromArgb(255, 150, 158, 170); break;
                    case "rangoli":
                        hi = Color.FromArgb(255, 255, 248, 230);
                        lo = Color.FromArgb(255, 255, 190, 120);
                        edge = Color.FromArgb(255, 220, 40, 90); break;
                    // These colours also apply to any key not listed, but the highlight arc below
                    // is drawn only for exactly "glass".
                    default: // glass
                        hi = Color.FromArgb(110, 255, 255, 255);
                        lo = Color.FromArgb(50, 160, 210, 255);
                        edge = Color.FromArgb(170, 255, 255, 255); break;
                }
                using (PathGradientBrush b = new PathGradientBrush(gp))
                {
                    // Shifting the gradient centre up and left of the middle makes the disc look
                    // domed.
                    b.CenterPoint = new PointF(cx - d * .18f, cy - d * .22f);
                    b.CenterColor = hi; b.SurroundColors = new Color[] { lo };
                    g.FillPath(b, gp);
                }
                // The rim pen is 5.5% of d and centred on the circle's edge, so half its width
                // lies outside rc.
                using (Pen p = new Pen(edge, d * .055f))
                    g.DrawEllipse(p, rc);
                if (frame == "rangoli")
                {
                    Color[] kols = { Color.DeepPink, Color.Orange, Color.LimeGreen,
                                     Color.DodgerBlue, Color.Gold, Color.MediumPurple };
                    // Eighteen dots 20° apart on the rim, cycling the six colours three times;
                    // each dot's radius is 3.5% of d.
                    for (int i = 0; i < 18; i++)
                    {
                        double a = i * Math.PI * 2 / 18;
                        float x = cx + (float)Math.Cos(a) * d / 2, y = cy + (float)Math.Sin(a) * d / 2;
                        float r = d * .035f;
                        using (SolidBrush b = new SolidBrush(kols[i % kols.Length]))
                            g.FillEllipse(b, x - r, y - r, 2 * r, 2 * r);
                    }
                }
                if (frame == "glass")
                {
                    // The arc is inset by 12% of d on every side and runs from 200° for 60°, a
                    // reflection on the upper left.
                    using (Pen p = new Pen(Color.FromArgb(190, 255, 255, 255), d * .03f))
                        g.DrawArc(p, rc.X + d * .12f, rc.Y + d * .12f, d * .76f, d * .76f, 200, 60);
                }
            }
        }

        // ----- the menus (key, Hindi, English) -----
        public static readonly string[][] Ropes = {
            new[]{"moli","मौली धागा (लाल-पीला)","Moli thread (red-yellow)"},
            new[]{"gold","सोने की चेन","Gold chain"},
            new[]{"silver","चाँदी की चेन","Silver chain"},
            new[]{"neon","नियॉन (चमकता)","Neon glow"},
            new[]{"leather","चमड़े की डोरी","Leather cord"},
            new[]{"moti","मोती की माला","Pearl string"},
            new[]{"rudraksha","रुद्राक्ष माला","Rudraksha beads"},
            new[]{"resham","काला रेशम","Black silk"},
            new[]{"rainbow","इंद्रधनुष धागा","Rainbow thread"},
            new[]{"jute","जूट की रस्सी","Jute rope"},
            new[]{"silk","मकड़ी का रेशमी धागा","Spider silk"}
        };
        /// <summary>
        /// Each row is key, Hindi label, English label; the key is the string DrawFrame compares.
        /// </summary>
        public static readonly string[][] Frames = {
            new[]{"none","बिना फ़्रेम","No frame"},
            new[]{"gold","सोने का गोल फ़्रेम","Gold round frame"},
            new[]{"silver","चाँदी का गोल फ़्रेम","Silver round frame"},
            new[]{"glass","काँच का बुलबुला","Glass bubble"},
            new[]{"rangoli","रंगोली फ़्रेम","Rangoli frame"}
        };
        /// <summary>
        /// Same layout; apart from "asli", each key has a case in TintMatrix.
        /// </summary>
        public static readonly string[][] Tints = {
            new[]{"asli","असली रंग","Original"},
            new[]{"sona","सुनहरा","Gold"},
            new[]{"chandi","चाँदी","Silver"},
            new[]{"laal","लाल","Red"},
            new[]{"gulabi","गुलाबी","Pink"},
            new[]{"baingani","बैंगनी","Purple"},
            new[]{"neela","नीला","Blue"},
            new[]{"hara","हरा","Green"},
            new[]{"kesaria","केसरिया","Saffron"}
        };
    }

    /// ✨ Text → a clean charm in the chosen colour. This draws the *letters themselves*
    /// (a glyph path), so it never turns into a picture that has to be cut out.
    static class TextCharm
    {
        public static Bitmap Make(string text, Color color)
        {
            // Font size falls with text length: up to 2 characters 150, 3 to 4 characters 112,
            // longer 84, so short text fills the charm. The fixed 900×360 canvas holds the glyphs;
            // Trim crops it and Fit caps the longer side at 220.
            float em = text.Length <= 2 ? 150 : text.Length <= 4 ? 112 : 84;
            Bitmap raw = new Bitmap(900, 360, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(raw))
            using (FontFamily ff = PickFamily())
            using (GraphicsPath gp = new GraphicsPath())
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);
                StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
                // The glyph outline is built as a path at (40, 40), leaving room for the thick rim
                // pen on the top and left.
                gp.AddString(text, ff, (int)FontStyle.Bold, em, new PointF(40, 40), sf);

                RectangleF b = gp.GetBounds();               // tight bbox of the glyphs
                // The 14-pixel edge pen is stroked before the fill, so the fill covers its inner
                // half and about 7 pixels of dark rim remain outside the letters.
                using (Pen edge = new Pen(Color.FromArgb(255, 74, 42, 0), 14)
                { LineJoin = LineJoin.Round })
                    g.DrawPath(edge, gp);                    // dark rim (outside the glyphs)

                // bevelled 3D fill in the chosen colour — reads as a real charm
                Color hi = Mix(color, Color.White, .55f);
                // hi is 55% of the way to white and lo 25% toward black. Example for pure red: hi
                // = (255, 140, 140), lo = (191, 0, 0).
                Color lo = Mix(color, Color.Black, .25f);
                using (LinearGradientBrush fill = new LinearGradientBrush(
                        new RectangleF(b.X, b.Y - 1, b.Width + 1, b.Height + 2), hi, lo,
                        LinearGradientMode.Vertical))
                {
                    // The blend runs hi at the top, the base colour at 45%, lo at 80% and back to
                    // the base colour at the bottom, which gives the bevel.
                    ColorBlend cb = new ColorBlend();
                    cb.Colors = new[] { hi, color, lo, color };
                    cb.Positions = new[] { 0f, .45f, .8f, 1f };
                    fill.InterpolationColors = cb;
                    g.FillPath(fill, gp);
                }
                // A 2-pixel half-transparent white line along the glyph edges adds the shine.
                using (Pen shine = new Pen(Color.FromArgb(120, 255, 255, 255), 2))
                    g.DrawPath(shine, gp);
            }
            // Trim returns a new bitmap, so raw is disposed here; Fit either returns trimmed
            // unchanged or disposes it and returns a smaller copy.
            Bitmap trimmed = Trim(raw, 8);
            raw.Dispose();
            return Fit(trimmed, 220);
        }

        static FontFamily PickFamily()
        {
            // Tries each preferred family in turn; the FontFamily constructor throws when a family
            // isn't installed, and the empty catch moves on to the next. The generic sans-serif
            // family is the last resort, and the caller disposes whatever is returned.
            string[] pref = { "Nirmala UI", "Mangal", "Segoe UI" };
            foreach (string pn in pref)
            {
                try { return new FontFamily(pn); }
                catch { }
            }
            return new FontFamily(System.Drawing.Text.GenericFontFamilies.SansSerif);
        }

        public static Color Mix(Color a, Color b, float t)
        {
            // Linear blend per channel from a at t = 0 to b at t = 1, truncated to int; alpha is
            // always 255 whatever either input's alpha.
            return Color.FromArgb(255,
                (int)(a.R + (b.R - a.R) * t),
                (int)(a.G + (b.G - a.G) * t),
                (int)(a.B + (b.B - a.B) * t));
        }

        /// crop to the visible pixels (+ a little padding)
        public static Bitmap Trim(Bitmap b, int pad)
        {
            // min starts past the far edges and max at -1, so the first visible pixel sets all
            // four; maxX still -1 after the scan means nothing was visible.
            int minX = b.Width, minY = b.Height, maxX = -1, maxY = -1;
            BitmapData bd = b.LockBits(new Rectangle(0, 0, b.Width, b.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] row = new int[b.Width];
            for (int y = 0; y < b.Height; y++)
            {
                // Each row is copied from Scan0 + y·Stride because Stride can differ from Width·4.
                // In 32bpp ARGB each int is one pixel with alpha in its top byte.
                System.Runtime.InteropServices.Marshal.Copy(
                    new IntPtr(bd.Scan0.ToInt64() + (long)y * bd.Stride), row, 0, b.Width);
                for (int x = 0; x < b.Width; x++)
                {
                    // Alpha above 8 counts as visible, so faint antialias fringes don't widen the
                    // crop.
                    if (((row[x] >> 24) & 0xFF) > 8)
                    {
                        if (x < minX) minX = x; if (x > maxX) maxX = x;
                        if (y < minY) minY = y; if (y > maxY) maxY = y;
                    }
                }
            }
            b.UnlockBits(bd);
            // With nothing visible the result is a same-size copy, so the caller can still dispose
            // the input.
            if (maxX < 0) return new Bitmap(b);
            // The output is the visible box plus pad on every side. Example: visible columns 40 to
            // 139 with pad 8 give width 100 + 16 = 116, the crop drawn at (8, 8).
            Bitmap o = new Bitmap(maxX - minX + 1 + pad * 2, maxY - minY + 1 + pad * 2,
                                  PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(o))
                g.DrawImage(b, new Rectangle(pad, pad, maxX - minX + 1, maxY - minY + 1),
                    new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1), GraphicsUnit.Pixel);
            return o;
        }

        public static Bitmap Fit(Bitmap b, int maxd)
        {
            // sc shrinks the longer side to maxd. Example: 580×230 with maxd 220 gives sc ≈ .379
            // and a 220×87 result.
            float sc = (float)maxd / Math.Max(b.Width, b.Height);
            // A bitmap that already fits is returned itself, not copied; otherwise it is disposed
            // below, so callers must not use b after this call either way.
            if (sc >= 1f) return b;
            // Math.Max keeps a very thin image at least one pixel wide and high.
            Bitmap o = new Bitmap(Math.Max(1, (int)(b.Width * sc)),
                                  Math.Max(1, (int)(b.Height * sc)), PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(o))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(b, 0, 0, o.Width, o.Height);
            }
            b.Dispose();
            return o;
        }

        /// a person's photo as a charm — plain, or cropped round inside a rim
        public static Bitmap FromPhoto(string file, bool round)
        {
            // The stream and decoded photo are disposed when this method ends, so both branches
            // copy the pixels into a new bitmap that doesn't depend on them.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            using (Bitmap ph = new Bitmap(fs))
            {
                if (!round)   // plain card
                {
                    // Plain card: drawn at full size into a new ARGB bitmap, then capped at 240 on
                    // the longer side.
                    Bitmap card = new Bitmap(ph.Width, ph.Height, PixelFormat.Format32bppArgb);
                    using (Graphics g = Graphics.FromImage(card))
                        g.DrawImage(ph, 0, 0, ph.Width, ph.Height);
                    return Fit(card, 240);
                }

                // round medallion — square-crop the middle, rim it in gold
                int S = Math.Min(ph.Width, ph.Height), D = 240;
                Bitmap o = new Bitmap(D, D, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(o))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    using (GraphicsPath gp = new GraphicsPath())
                    {
                        gp.AddEllipse(6, 6, D - 12, D - 12);
                        using (TextureBrush tb = new TextureBrush(ph,
                                new Rectangle((ph.Width - S) / 2, (ph.Height - S) / 2, S, S)))
                        {
                            // The texture is scaled so the S-pixel square matches the 228-pixel
                            // circle, then shifted by 6 with Append so the shift follows the
                            // scaling and lines up with the ellipse at (6, 6); for the 1200×800
                            // photo the scale is 228/800 = .285.
                            tb.ScaleTransform((D - 12f) / S, (D - 12f) / S);
                            tb.TranslateTransform(6, 6, MatrixOrder.Append);
                            g.FillPath(tb, gp);
                        }
                        // A 7-pixel gold rim and a 2-pixel pale line on the same path cover the
                        // circle's edge; the medallion is always 240×240 whatever the photo size.
                        using (Pen rim = new Pen(Color.FromArgb(255, 214, 160, 30), 7))
                            g.DrawPath(rim, gp);                       // gold rim
                        using (Pen hi = new Pen(Color.FromArgb(255, 255, 236, 160), 2))
                            g.DrawPath(hi, gp);
                    }
                }
                return o;
            }
        }
    }
}
