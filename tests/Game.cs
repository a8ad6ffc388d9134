using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test's run: a new engine, device and persistent folder, the shipped streaming assets with the
/// bundle server at a file:// folder of the example's bundles and images.
/// </summary>
static class Game
{
    // The last run's folders go when a new run starts.
    private static readonly string Root = Path.Combine(Path.GetTempPath(), "game-tests");

    /// <summary>
    /// Runs once per test process, so folders from earlier runs are removed before any test makes
    /// its own.
    /// </summary>
    static Game()
    {
        if (Directory.Exists(Root))
            Directory.Delete(Root, true);
    }

    public static string Folder { get; private set; }

    public static string Server { get { return new Uri(Path.Combine(Folder, "server")).AbsoluteUri; } }

    public static void Reset()
    {
        // A fresh folder per test keeps one test's saved data out of the next, since Root is only
        // cleared once per process.
        Folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Copy(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), Path.Combine(Folder, "streaming"));
        Copy(Path.Combine(AppContext.BaseDirectory, "server"), Path.Combine(Folder, "server"));
        var settings = Path.Combine(Folder, "streaming", "settings.json");
        // Points the shipped server address at the copied folder, so bundles load from disk; this
        // must follow the copy so the original asset stays untouched.
        File.WriteAllText(settings, File.ReadAllText(settings).Replace("http://127.0.0.1:8000", Server));
        Application.streamingAssetsPath = Path.Combine(Folder, "streaming");
        Application.persistentDataPath = Path.Combine(Folder, "persistent");
        // A native method needs an entry here to succeed; tests remove one to make that call fail.
        // Readiness checks answer 1, and calls with no result answer null.
        AndroidJavaClass.answers.Clear();
        foreach (var method in new[] { "IsGTMReady", "IsHCNF_Ready", "IsSyncReady" })
            AndroidJavaClass.answers[method] = 1;
        foreach (var method in new[] { "SendEvent", "SendAF_Event", "SendOfferEvent", "PreloadSync", "LaunchSync" })
            AndroidJavaClass.answers[method] = null;
        AndroidJavaClass.answers["GetAdditionalSyncInfo"] = "{name: 'Pharaoh', iconUrl: '" + Server + "/images/icon.png', splashUrl: '" + Server + "/images/splash.png'}";
        Restart();
    }

    /// <summary>
    /// A new launch on the same folders.
    /// </summary>
    public static void Restart()
    {
        // Everything a launch builds is dropped, and saved data is reread from disk, so values
        // must be saved before a restart to survive it.
        Host.Reset();
        AndroidJavaClass.calls.Clear();
        GameContext.GameLogic = null;
        GameContext.GameFlow = null;
        PersistenceManager.RefreshData();
    }

    public static void Start()
    {
        new GameObject("Main").AddComponent<Bootstrap>();
        // One frame lets the bootstrap's startup run before the test asserts.
        Host.PlayFrame(0.1f);
    }

    public static void PlayUntil(Func<bool> condition)
    {
        // Gives up after 10 seconds of real time; the final assert then reports the condition's
        // last value.
        var giveUp = DateTime.UtcNow.AddSeconds(10);
        while (DateTime.UtcNow < giveUp && !condition())
        {
            Host.PlayFrame(0.1f);
            // The sleep gives background loads time to finish between frames.
            Thread.Sleep(2);
        }
        Assert.True(condition());
    }

    public static void Play(float seconds)
    {
        for (var time = 0f; time < seconds; time += 0.1f)
        {
            Host.PlayFrame(0.1f);
            Thread.Sleep(1);
        }
    }

    public static bool Called(string call)
    {
        // Calls are recorded with the class prefix and their arguments, e.g. "LaunchSync()" is
        // matched as "com.lanrizo.slib.Bridge.LaunchSync()".
        return AndroidJavaClass.calls.Contains("com.lanrizo.slib.Bridge." + call);
    }

    private static void Copy(string from, string to)
    {
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }
}
