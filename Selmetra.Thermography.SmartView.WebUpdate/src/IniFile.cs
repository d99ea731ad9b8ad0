using System;
using System.Collections.Generic;
using System.IO;

namespace Raylib.IO
{
    /// <summary>
    /// Reads an INI file ("[Section]" lines, then "Key=Value" lines); names match without regard
    /// to case, as in the Windows profile functions.
    /// </summary>
    public class IniFile
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string fileName)
        {
            string section = string.Empty;
            foreach (string rawLine in File.ReadAllLines(fileName))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (line.IndexOf('=') > 0)
                {
                    // The first of two equal keys in a section wins, as in the Windows profile functions.
                    string key = section + "\n" + line.Substring(0, line.IndexOf('=')).Trim();
                    if (!values.ContainsKey(key))
                        values[key] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
        }

        /// <summary>The value of Key in Section, or an empty string when either is missing.</summary>
        public string ReadString(string Section, string Key)
        {
            string value;
            return values.TryGetValue(Section + "\n" + Key, out value) ? value : string.Empty;
        }
    }
}
