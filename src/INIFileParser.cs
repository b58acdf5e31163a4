using System;
using System.Collections.Generic;
using System.IO;

namespace AdvisorUpgrade
{
    /// <summary>
    /// Reads an INI file once: [Section] lines, key=value lines and ; comment lines. Section and
    /// key names match without regard to case, as in Windows INI files, and the first of two equal
    /// keys in a section wins.
    /// </summary>
    class INIFileParser
    {
        // Settings by section name, then by key name
        private Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public INIFileParser(string iniFilePath)
        {
            Dictionary<string, string> section = null;

            foreach (string fileLine in File.ReadAllLines(iniFilePath))
            {
                string line = fileLine.Trim();
                int separator = line.IndexOf('=');

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string sectionName = line.Substring(1, line.Length - 2).Trim();
                    if (!sections.TryGetValue(sectionName, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        sections.Add(sectionName, section);
                    }
                }
                // Comment lines, blank lines and lines before the first section are skipped.
                else if (section != null && !line.StartsWith(";") && separator > 0)
                {
                    string key = line.Substring(0, separator).Trim();
                    if (!section.ContainsKey(key))
                        section.Add(key, line.Substring(separator + 1).Trim());
                }
            }
        }

        /// <summary>
        /// Returns the value of key in section, or null where the section or the key is absent.
        /// </summary>
        public string GetSetting(string sectionName, string key)
        {
            Dictionary<string, string> section;
            string value;

            if (sections.TryGetValue(sectionName, out section) && section.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
