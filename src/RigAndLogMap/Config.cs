/*
 * Holds INI settings in memory as sections of key/value pairs, with section and key names compared
 * regardless of case. LOAD picks the first of up to three file names whose file can be opened or
 * created, clears memory and parses that file. Read methods then answer from memory with the
 * caller's default, Write methods change only memory, and SAVE rewrites the whole file; until LOAD
 * finds a file, path is null and SAVE writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

/// <summary>
/// The program's settings: a plain INI file under the exe's folder, held in memory between LOAD and SAVE.
/// </summary>
public static class Config
{
    public static bool useProfiles = false;
    public static string FileName = "Config.ini";
    public static string ifBadFileName1 = "";
    public static string ifBadFileName2 = "";

    static string path;
    static readonly Dictionary<string, Dictionary<string, string>> sections =
        new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The section for values shared by every profile on this machine.
    /// </summary>
    public static string machine(string section)
    {
        // With profiles on, section FormMap is stored as MACHINE_FormMap; with them off the name
        // passes through unchanged.
        return useProfiles ? "MACHINE_" + section : section;
    }

    /// <summary>
    /// Takes the first of FileName, ifBadFileName1 and ifBadFileName2 that can be opened, and reads it.
    /// </summary>
    internal static void LOAD()
    {
        sections.Clear();
        path = null;
        // Empty names are skipped; ifBadFileName1 is tried only when FileName fails, e.g. when a
        // folder on its path is an existing file.
        foreach (string name in new[] { FileName, ifBadFileName1, ifBadFileName2 }.Where(n => !string.IsNullOrEmpty(n)))
        {
            try
            {
                string p = PROCKI.exePath(name);
                Directory.CreateDirectory(Path.GetDirectoryName(p));
                // OpenOrCreate with ReadWrite both creates a missing file and proves it is
                // writable.
                using (new FileStream(p, FileMode.OpenOrCreate, FileAccess.ReadWrite)) { }
                path = p;
                break;
            }
            catch (Exception) { }
        }
        if (path == null) return;

        Dictionary<string, string> section = null;
        foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
        {
            int eq = line.IndexOf('=');
            // Lines before the first [header] and lines without '=' are dropped; only the first
            // '=' splits, so 'a = b=c' stores key a with value b=c, and a repeated key keeps its
            // last value.
            if (line.StartsWith("[") && line.EndsWith("]"))
                section = GetSection(line.Substring(1, line.Length - 2));
            else if (section != null && eq >= 0)
                section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
        }
    }

    internal static void SAVE()
    {
        if (path == null) return;
        var lines = new List<string>();
        foreach (var section in sections)
        {
            lines.Add("[" + section.Key + "]");
            lines.AddRange(section.Value.Select(kv => kv.Key + "=" + kv.Value));
            lines.Add("");
        }
        File.WriteAllLines(path, lines);
    }

    static Dictionary<string, string> GetSection(string name)
    {
        if (!sections.TryGetValue(name, out var section))
            sections[name] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        return section;
    }

    public static string ReadValue(string section, string key, string defaultValue)
    {
        return sections.TryGetValue(section, out var s) && s.TryGetValue(key, out var value) ? value : defaultValue;
    }

    public static double ReadDoubleValue(string section, string key, double defaultValue)
    {
        // Invariant parsing reads '11.5' as 11.5 under any culture; text that does not parse gives
        // the default.
        return double.TryParse(ReadValue(section, key, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
            ? value : defaultValue;
    }

    public static bool ReadBoolValue(string section, string key, bool defaultValue)
    {
        return bool.TryParse(ReadValue(section, key, ""), out bool value) ? value : defaultValue;
    }

    public static void WriteValue(string section, string key, string value)
    {
        GetSection(section)[key] = value;
    }

    public static void WriteValue(string section, string key, double value)
    {
        // The round-trip format writes the double so that ReadDoubleValue gets the same value
        // back.
        WriteValue(section, key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    public static void WriteValue(string section, string key, bool value)
    {
        WriteValue(section, key, value.ToString());
    }
}
