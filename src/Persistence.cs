/*
 * Keeps lifetime totals in a stats.json file under a given directory without a JSON library. Load
 * pulls each field out with regular expressions, and Save writes the same layout by hand through a
 * temporary file. A failed Load sets a flag that makes every later Save do nothing until a Load
 * succeeds or Reset clears it. SessionSeconds is never written and is set to zero on each load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ValheimSagaStats
{
    [Serializable]
    public class StatsData
    {
        public long DamageDealt;
        public long DamageTaken;
        public int Kills;
        public int Deaths;
        public int Parries;
        public double DistanceMeters;
        public long PlaySeconds;
        public long SessionSeconds;
        public Dictionary<string, int> KillsByCreature = new Dictionary<string, int>();
    }

    public class StatsStore
    {
        private readonly string _directory;
        private readonly string _filePath;
        private bool _loadFailed;

        public StatsData Data { get; private set; } = new StatsData();

        public StatsStore(string directory)
        {
            _directory = directory;
            _filePath = Path.Combine(directory, "stats.json");
        }

        public void Load()
        {
            _loadFailed = false;
            try
            {
                if (!Directory.Exists(_directory)) Directory.CreateDirectory(_directory);
                // A missing file leaves Data untouched, so the first run starts from a fresh,
                // zeroed StatsData.
                if (!File.Exists(_filePath)) return;

                string json = File.ReadAllText(_filePath);
                Data = new StatsData
                {
                    DamageDealt = ReadLong(json, "DamageDealt"),
                    DamageTaken = ReadLong(json, "DamageTaken"),
                    Kills = (int)ReadLong(json, "Kills"),
                    Deaths = (int)ReadLong(json, "Deaths"),
                    Parries = (int)ReadLong(json, "Parries"),
                    DistanceMeters = ReadDouble(json, "DistanceMeters"),
                    PlaySeconds = ReadLong(json, "PlaySeconds"),
                    SessionSeconds = 0,
                };

                // This captures the text between the braces after KillsByCreature. The inner regex
                // then takes each quoted key, which may contain backslash escapes, followed by a
                // whole number.
                var mKills = Regex.Match(json, @"""KillsByCreature""\s*:\s*\{([^}]*)\}", RegexOptions.Singleline);
                if (mKills.Success)
                {
                    var pairs = Regex.Matches(mKills.Groups[1].Value, @"""((?:\\.|[^""])*)""\s*:\s*(\d+)");
                    foreach (Match kv in pairs)
                    {
                        // Undoes Escape's quote and backslash escaping; line breaks that Escape
                        // turned into spaces stay as spaces.
                        string key = kv.Groups[1].Value.Replace("\\\"", "\"").Replace("\\\\", "\\");
                        int v;
                        if (int.TryParse(kv.Groups[2].Value, out v)) Data.KillsByCreature[key] = v;
                    }
                }
            }
            catch (Exception e)
            {
                // Save then leaves the file alone, so the totals it holds are not overwritten.
                _loadFailed = true;
                Debug.LogWarning("[Valheim Saga Stats] Load failed: " + e.Message);
            }
        }

        static long ReadLong(string json, string key)
        {
            // A missing key or an unparsable number reads as 0, so a file lacking a field still
            // loads; for example "Kills": 12 gives 12.
            var m = Regex.Match(json, "\"" + Regex.Escape(key) + "\"\\s*:\\s*(-?\\d+)");
            long v;
            return m.Success && long.TryParse(m.Groups[1].Value, out v) ? v : 0;
        }

        static double ReadDouble(string json, string key)
        {
            // Accepts an optional decimal fraction, as in 1234.5, and parses with the invariant
            // culture so the local decimal separator does not change the result.
            var m = Regex.Match(json, "\"" + Regex.Escape(key) + "\"\\s*:\\s*(-?\\d+(?:\\.\\d+)?)");
            double v;
            return m.Success && double.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        public void Save()
        {
            if (_loadFailed) return;
            try
            {
                if (!Directory.Exists(_directory)) Directory.CreateDirectory(_directory);

                var sb = new StringBuilder();
                sb.AppendLine("{");
                sb.AppendLine("  \"DamageDealt\": " + Data.DamageDealt + ",");
                sb.AppendLine("  \"DamageTaken\": " + Data.DamageTaken + ",");
                sb.AppendLine("  \"Kills\": " + Data.Kills + ",");
                sb.AppendLine("  \"Deaths\": " + Data.Deaths + ",");
                sb.AppendLine("  \"Parries\": " + Data.Parries + ",");
                sb.AppendLine("  \"DistanceMeters\": " + Data.DistanceMeters.ToString("R", CultureInfo.InvariantCulture) + ",");
                sb.AppendLine("  \"PlaySeconds\": " + Data.PlaySeconds + ",");
                sb.AppendLine("  \"KillsByCreature\": {");
                int i = 0;
                foreach (var kv in Data.KillsByCreature)
                {
                    sb.Append("    \"").Append(Escape(kv.Key)).Append("\": ").Append(kv.Value);
                    // The counter puts a comma after every entry except the last; an empty
                    // dictionary writes an empty object.
                    if (++i < Data.KillsByCreature.Count) sb.Append(',');
                    sb.AppendLine();
                }
                sb.AppendLine("  }");
                sb.AppendLine("}");

                // Writing the full text to a .tmp file first means a failure during the write
                // leaves the previous stats.json intact. The old file is deleted before the move
                // because File.Move does not overwrite an existing target.
                string tmp = _filePath + ".tmp";
                File.WriteAllText(tmp, sb.ToString());
                if (File.Exists(_filePath)) File.Delete(_filePath);
                File.Move(tmp, _filePath);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Valheim Saga Stats] Save failed: " + e.Message);
            }
        }

        static string Escape(string s)
        {
            // Null becomes an empty key, and carriage returns and newlines become spaces, so each
            // name stays on one line of the file.
            return (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", " ").Replace("\n", " ");
        }

        public void Reset()
        {
            // Clearing the flag lets the following Save overwrite the file with zeroed totals,
            // even after a failed Load.
            Data = new StatsData();
            _loadFailed = false;
            Save();
        }
    }
}
