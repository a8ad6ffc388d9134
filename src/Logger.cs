/*
 * Prefixes each message with its bracketed group and passes it to the engine's log or error log.
 */
using UnityEngine;

public static class Common
{
    public const string ASSET_BUNDLES = "ASSET_BUNDLES";
}

/// <summary>
/// Writes each message with its group through the engine's log.
/// </summary>
public static class Logger
{
    public static void Log(string message, string group)
    {
        Debug.Log(string.Format("[{0}] {1}", group, message));
    }

    public static void LogFormat(string format, string group, params object[] args)
    {
        // The group is not one of the format arguments: LogFormat("Launch {0}", "APPLICATION", 3)
        // logs "[APPLICATION] Launch 3".
        Log(string.Format(format, args), group);
    }

    public static void LogError(string message, string group)
    {
        Debug.LogError(string.Format("[{0}] {1}", group, message));
    }

    public static void LogErrorFormat(string format, string group, params object[] args)
    {
        LogError(string.Format(format, args), group);
    }
}
