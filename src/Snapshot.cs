/*
 * Renders a 1300×990 PNG contact sheet of 15 sample charms in a 5×3 grid of 260×330 cells, after
 * loading the image library. Each cell draws a curved rope in a style taken cyclically from
 * Styles.Ropes, hangs a library image from the rope's last point and captions the cell with its
 * rope and frame names. Only the third row (i 10–14) gets a frame, taken from Styles.Frames
 * entries 0–4.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace PelveZa
{
	internal static class Snapshot
	{
		public static void Make(string outFile)
		{
			Library.Load();
			int cols = 5, w = 260, h = 330;
			string[] items = { "diya", "nazar", "nimbumirchi", "om", "tiranga", "mor", "jaihind", "swastik", "ghanti", "maa" };
			using (var bmp = new Bitmap(cols * w, 3 * h, PixelFormat.Format32bppArgb))
			using (var g = Graphics.FromImage(bmp)) {
				g.Clear(Color.FromArgb(46, 58, 82));
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				for (int i = 0; i < 15; i++) {
					// Cell origin from index, e.g. i=7 gives column 2, row 1, so x0=520, y0=330.
					float x0 = (i % cols) * w, y0 = (i / cols) * h;
					string rope = Styles.Ropes[i % Styles.Ropes.Length][0];
					string frame = i >= 10 ? Styles.Frames[i - 10][0] : "none";
					PointF[] pts = new PointF[12];
					for (int s = 0; s < 12; s++) {
						float t = s / 11f;
						// The rope drops 160 px while swaying right by sin(1.4t)·40·t, so the last
						// point sits about 39 px right of the cell centre.
						pts[s] = new PointF(x0 + w / 2 + (float)Math.Sin(t * 1.4) * 40 * t, y0 + 10 + t * 160);
					}
					Styles.DrawRope(g, pts, rope, 1f);
					Bitmap img = Library.Image(items[i % items.Length]);
					float sz = 92f;
					PointF l = pts[11];
					// The frame is centred 52 px below the rope end (6 + half of 92), and the
					// image inside shrinks to 72% (about 66 px).
					if (frame != "none") { Styles.DrawFrame(g, l.X, l.Y + 6 + sz / 2f, sz, frame); sz *= 0.72f; }
					float fit = sz / Math.Max(img.Width, img.Height);
					float gw = img.Width * fit, gh = img.Height * fit;
					// A framed image is centred on that same 52 px point; an unframed one hangs
					// with its top 6 px below the rope end.
					float gtop = frame != "none" ? l.Y + 6 + 46 - gh / 2f : l.Y + 6;
					g.DrawImage(img, l.X - gw / 2, gtop, gw, gh);
					using (var f = new Font("Nirmala UI", 10))
						g.DrawString(rope + " / " + frame, f, Brushes.White, x0 + 8, y0 + h - 26);
				}
				bmp.Save(outFile, ImageFormat.Png);
			}
		}
	}
}
