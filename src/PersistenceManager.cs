/*
 * Keeps a string map in memory, loaded from persistence.json on first access; the typed getters
 * and setters convert with the invariant culture. Set calls change memory only, Save writes the
 * whole map to disk, and RefreshData replaces memory with the file, dropping unsaved values.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Values held in memory and kept in one file under Application.persistentDataPath.
/// </summary>
public static class PersistenceManager
{
    private static readonly JSONSerializer serializer = new JSONSerializer();
    private static Dictionary<string, string> values;
    /// <summary>
    /// The last map written or read, which RefreshData compares against to detect changes made
    /// outside.
    /// </summary>
    private static Dictionary<string, string> saved;

    private static string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "persistence.json"); }
    }

    private static Dictionary<string, string> Values
    {
        get
        {
            if (values == null)
                RefreshData();
            return values;
        }
    }

    public static string GetString(string key, string defaultValue)
    {
        string value;
        return Values.TryGetValue(key, out value) ? value : defaultValue;
    }

    public static void SetString(string key, string value)
    {
        Values[key] = value;
    }

    public static int GetInt(string key, int defaultValue)
    {
        int value;
        // A missing key gives null, which fails to parse, so the default is returned; unparsable
        // text gets the default the same way.
        return int.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    public static void SetInt(string key, int value)
    {
        SetString(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static float GetFloat(string key, float defaultValue)
    {
        float value;
        return float.TryParse(GetString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    public static void SetFloat(string key, float value)
    {
        SetString(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, serializer.Serialize(Values));
        // Taken after writing, so the next RefreshData compares the file against what this save
        // wrote.
        saved = new Dictionary<string, string>(values);
    }

    /// <summary>
    /// Reads the file again and holds its values; true when they differ from what was last saved or read.
    /// </summary>
    public static bool RefreshData()
    {
        var read = File.Exists(FilePath) ? serializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        // False on the first read, as there is nothing to compare. Otherwise a different count, or
        // any saved pair absent from read, means changed, e.g. saved {a:1} against read {a:2}.
        var changed = saved != null && (saved.Count != read.Count || saved.Except(read).Any());
        saved = read;
        values = new Dictionary<string, string>(read);
        return changed;
    }
}
