// Stand-in for the INIFileParser library, which no registry here serves: reads "[Section]" and
// "key=value" lines, the members Draravo's Lock and DraravoContext call.
using System.Collections.Generic;
using System.IO;

namespace INIFileParser
{
    public class IniFile
    {
        private readonly List<IniFileSection> _sections = new List<IniFileSection>();

        /// <summary>A missing file has no sections.</summary>
        public IniFile(string path)
        {
            if (!File.Exists(path))
                return;
            IniFileSection section = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new IniFileSection(line.Substring(1, line.Length - 2).Trim());
                    _sections.Add(section);
                }
                else if (section != null && line.IndexOf('=') > 0)
                {
                    var i = line.IndexOf('=');
                    section.Keys[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
        }

        public IEnumerable<IniFileSection> Sections => _sections;
    }

    public class IniFileSection
    {
        internal readonly Dictionary<string, string> Keys = new Dictionary<string, string>();

        public IniFileSection(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>A missing key gives "".</summary>
        public string get_key(string name)
        {
            return Keys.TryGetValue(name, out var value) ? value : "";
        }
    }
}
