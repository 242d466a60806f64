namespace PelveZa
{
    // Every text of the program goes through T, in the language chosen in the menu.
    static class L
    {
        public static string Lang = "hien";

        public static string T(string hi, string en)
        {
            if (Lang == "hi") return hi;
            if (Lang == "en") return en;
            if (hi == en) return hi;
            // Long messages keep their line breaks, so the two languages stand as paragraphs.
            return hi.Contains("\n") ? hi + "\n\n" + en : hi.TrimEnd() + " / " + en.TrimStart();
        }
    }
}
