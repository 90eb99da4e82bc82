using System.Collections.Generic;
using System.IO;

namespace CapronCAD.LIB.Classes
{
    /// <summary>
    /// Writes key=value lines under [section] headers of an INI file, as WritePrivateProfileString
    /// does: an existing key is replaced in place, a new key goes at the end of its section and a
    /// new section at the end of the file.
    /// </summary>
    public class IniFileEditor
    {
        private readonly string path;

        public IniFileEditor(string iniPath)
        {
            path = iniPath;
        }

        public void IniWriteValue(string section, string key, string value)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int sectionLine = -1;
            int insertAt = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    if (sectionLine >= 0)
                        break;
                    if (string.Equals(line, "[" + section + "]", System.StringComparison.OrdinalIgnoreCase))
                    {
                        sectionLine = i;
                        insertAt = i + 1;
                    }
                }
                else if (sectionLine >= 0)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, System.StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(path, lines);
                        return;
                    }
                    if (line.Length > 0)
                        insertAt = i + 1;
                }
            }
            if (sectionLine < 0)
            {
                lines.Add("[" + section + "]");
                insertAt = lines.Count;
            }
            lines.Insert(insertAt, key + "=" + value);
            File.WriteAllLines(path, lines);
        }
    }
}
