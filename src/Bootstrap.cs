/*
 * Reads settings, game flow and bundle configuration from streaming assets, wires the application,
 * bridge and offers singletons, then starts the lobby load; each step feeds later ones through
 * shared static state.
 */
using System.IO;
using Assets.Scripts.Controllers.AssetBundles.Entities;
using Slots.GameFlow;
using UnityEngine;

/// <summary>
/// The start, on the first scene's object: creates the managers, reads the data shipped in streaming
/// assets, initializes the asset bundles and loads the lobby.
/// </summary>
public class Bootstrap : MonoBehaviour
{
    protected void Awake()
    {
        var serializer = new JSONSerializer();
        // Configuration and GameFlow are set first because later steps read them: bundle urls use
        // Configuration.Instance and LoadLobby takes GameFlow.Lobbies[0].
        Configuration.Instance = serializer.Deserialize<Configuration>(ReadStreamingAsset("settings.json"));
        GameContext.GameFlow = serializer.Deserialize<GameFlow>(ReadStreamingAsset("gameflow.json"));

        var applicationManager = ApplicationManager.Instance;
        applicationManager.SessionStart += () => Logger.Log("Session started", "APPLICATION");
        applicationManager.SessionEnd += () => Logger.LogFormat("Session ended, mode {0}", "APPLICATION", applicationManager.CurrentMode);
        Logger.LogFormat("Launch {0}, day {1}", "APPLICATION", applicationManager.LaunchNumber, applicationManager.Day);

        var bridge = SlibBridge.Instance;
        bridge.defaultGameName = "DefaultGame";
        bridge.defaultTexture = new Texture2D(1, 1) { name = "DefaultIcon" };
        bridge.defaultSplash = new Texture2D(1, 1) { name = "DefaultSplash" };
        // Set here in Awake, ahead of OffersManager's Start coroutine, which reads it.
        BaseGenericSingleton<Offers.OffersManager>.Instance.ConfigurationProvider = bridge;

        // AddComponent runs ResourcesManager's Awake at once, so AssetsBundlesManager exists
        // before Initialize; it must also exist before LoadLobby, which finds it with
        // FindObjectOfType.
        var resourcesManager = new GameObject("ResourcesManager").AddComponent<ResourcesManager>();
        resourcesManager.AssetsBundlesManager.Initialize(serializer.Deserialize<AssetBundlesConfigData>(ReadStreamingAsset("assetbundles.json")));

        BaseGenericSingleton<ScenesManager>.Instance.LoadLobby(false, false);
    }

    private static string ReadStreamingAsset(string fileName)
    {
        return File.ReadAllText(Path.Combine(Application.streamingAssetsPath, fileName));
    }
}
