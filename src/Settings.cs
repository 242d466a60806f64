/*
 * Reads and writes the user's settings as XML in the user folder. Load never fails and always
 * returns at least one charm; Save overwrites the whole file.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace PelveZa
{
    // Public because XmlSerializer only writes public types.
    public class Settings
    {
        public string Lang = "hien", Sound = "bell";
        public bool Breeze, Hidden;
        // Left empty here: XmlSerializer adds the saved charms to whatever the list holds.
        public List<CharmCfg> Charms = new List<CharmCfg>();

        static string FilePath { get { return Path.Combine(Program.UserDir, "settings.xml"); } }

        public static Settings Load()
        {
            Settings s;
            // A missing, unreadable or malformed file all end in defaults.
            try { using (FileStream f = File.OpenRead(FilePath)) s = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(f); }
            catch { s = new Settings(); }
            // An empty saved list still yields one default diya charm.
            if (s.Charms.Count == 0) s.Charms.Add(new CharmCfg());
            return s;
        }

        public void Save()
        {
            using (FileStream f = File.Create(FilePath)) new XmlSerializer(typeof(Settings)).Serialize(f, this);
        }
    }

    public class CharmCfg
    {
        public string Id = "diya", Rope = "moli", Frame = "none", Tint = "asli";
        public float Size = 1f, X = 0.85f;
        public int RopeLen = 150, Monitor = 0;

        /// <summary>
        /// Every field is a string or a number, so the shallow copy shares nothing that can change.
        /// </summary>
        public CharmCfg Clone() { return (CharmCfg)MemberwiseClone(); }
    }
}
