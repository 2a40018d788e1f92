using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObsaLia
{
    /// <summary>
    /// Settings file of "[Section]" headers and "key=value" lines; section and key names match
    /// without regard to case.
    /// </summary>
    class IniFile
    {
        private readonly string m_strPath;

        public IniFile(string strPath)
        {
            m_strPath = strPath;
        }

        /// <summary>
        /// Gives "" when the file, the section or the key is missing.
        /// </summary>
        public string Read(string strKey, string strSection)
        {
            if (!File.Exists(m_strPath))
                return string.Empty;

            List<string> lines = File.ReadAllLines(m_strPath).ToList();
            int nIndex = FindKey(lines, strKey, strSection, out _);
            if (nIndex < 0)
                return string.Empty;

            string strLine = lines[nIndex];
            return strLine.Substring(strLine.IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Replaces the key's value, or adds the key at the end of its section, adding the section
        /// at the end of the file when it is missing.
        /// </summary>
        public void Write(string strKey, string strValue, string strSection)
        {
            List<string> lines = File.Exists(m_strPath) ? File.ReadAllLines(m_strPath).ToList() : new List<string>();
            string strLine = strKey + "=" + strValue;
            int nIndex = FindKey(lines, strKey, strSection, out int nSectionEnd);
            if (nIndex >= 0)
                lines[nIndex] = strLine;
            else if (nSectionEnd >= 0)
                lines.Insert(nSectionEnd, strLine);
            else
            {
                lines.Add("[" + strSection + "]");
                lines.Add(strLine);
            }
            File.WriteAllLines(m_strPath, lines);
        }

        /// <summary>
        /// Index of the key's line, or -1; nSectionEnd is where a new key of the section goes, or -1
        /// when the section is missing.
        /// </summary>
        private static int FindKey(List<string> lines, string strKey, string strSection, out int nSectionEnd)
        {
            nSectionEnd = -1;
            bool bInSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string strLine = lines[i].Trim();
                if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                {
                    bInSection = string.Equals(strLine.Substring(1, strLine.Length - 2).Trim(), strSection, StringComparison.OrdinalIgnoreCase);
                    if (bInSection)
                        nSectionEnd = i + 1;
                    continue;
                }
                if (!bInSection || strLine.Length == 0)
                    continue;

                nSectionEnd = i + 1;
                int nEqual = strLine.IndexOf('=');
                if ((nEqual > 0) && string.Equals(strLine.Substring(0, nEqual).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
