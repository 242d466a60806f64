/*
 * Builds two short sound effects from formulas and plays them with SoundPlayer. Wav samples a
 * function of time into an in-memory WAV; Play creates each effect's player on first request,
 * keeps it in a static field for later calls, and swallows any failure.
 */
using System;
using System.IO;
using System.Media;
using System.Text;

namespace PelveZa
{
    /// 🔔 tiny tunes made by code — no music files to find or break
    static class Sounds
    {
        static SoundPlayer bell, ghungroo;

        static MemoryStream Wav(Func<double, double> f, double secs)
        {
            // 16-bit mono PCM at 22050 Hz, two bytes per sample. Example: .9 s gives n = 19845 and
            // 39690 data bytes.
            int rate = 22050, n = (int)(rate * secs);
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + n * 2);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt ")); w.Write(16);
            w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2);
            w.Write((short)2); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(n * 2);
            for (int i = 0; i < n; i++)
            {
                double v = f(i / (double)rate);
                // Samples are clipped to -1..1 and scaled by 12000, below the 16-bit limit.
                if (v > 1) v = 1; if (v < -1) v = -1;
                w.Write((short)(v * 12000));
            }
            ms.Position = 0;
            return ms;
        }

        public static void Play(string kind)
        {
            try
            {
                if (kind == "bell")
                {
                    // Three sine partials fading as e^(−5t); their weights sum to 1.05, which
                    // Wav's clipping bounds.
                    if (bell == null)
                        bell = new SoundPlayer(Wav(t => Math.Exp(-t * 5)
                              * (.6 * Math.Sin(2 * Math.PI * 1568 * t)
                               + .3 * Math.Sin(2 * Math.PI * 2349 * t)
                               + .15 * Math.Sin(2 * Math.PI * 3136 * t)), .9));
                    bell.Play();
                }
                else if (kind == "ghungroo")
                {
                    if (ghungroo == null)
                    {
                        // Four strikes, each a tone at 4200 + 3000·start Hz plus noise, decaying
                        // fast; the fixed seed repeats the noise every run.
                        Random rnd = new Random(7);
                        double[] starts = { 0, .05, .11, .16 };
                        ghungroo = new SoundPlayer(Wav(t =>
                        {
                            double v = 0;
                            foreach (double s in starts)
                            {
                                double dt = t - s;
                                if (dt >= 0) v += Math.Exp(-dt * 28)
                                              * (.4 * Math.Sin(2 * Math.PI * (4200 + s * 3000) * dt)
                                               + .35 * (rnd.NextDouble() * 2 - 1));
                            }
                            return v;
                        }, .45));
                    }
                    ghungroo.Play();
                }
            }
            catch { /* sound is a sweetener, never a blocker */ }
        }
    }
}
