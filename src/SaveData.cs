using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// The game's save file: one "key=value" line per entry, ints and bools written as text.
/// </summary>
public class SaveData
{
    private Dictionary<string, string> values = new Dictionary<string, string>();

    public object this[string key]
    {
        set { values[key] = Convert.ToString(value, CultureInfo.InvariantCulture); }
    }

    public void Save(string path)
    {
        List<string> lines = new List<string>();
        foreach (KeyValuePair<string, string> item in values)
        {
            lines.Add(item.Key + "=" + item.Value);
        }
        File.WriteAllLines(path, lines);
    }

    /// <summary>
    /// Null when the file can't be read.
    /// </summary>
    public static SaveData Load(string path)
    {
        try
        {
            SaveData sd = new SaveData();
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                sd.values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            return sd;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// A missing or unreadable key leaves value as the caller had it.
    /// </summary>
    public bool TryGetValue(string key, out int value)
    {
        if (values.TryGetValue(key, out string text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
        {
            value = parsed;
            return true;
        }
        Unsafe.SkipInit(out value);
        return false;
    }

    public bool TryGetValue(string key, out bool value)
    {
        if (values.TryGetValue(key, out string text) && bool.TryParse(text, out bool parsed))
        {
            value = parsed;
            return true;
        }
        Unsafe.SkipInit(out value);
        return false;
    }
}
