using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Controllers.AssetBundles.Entities;
using UnityEngine;
using Xunit;

public class AssetBundleTests
{
    private readonly ResourcesManager resources;
    private readonly AssetsBundlesManager manager;

    public AssetBundleTests()
    {
        Game.Reset();
        Game.Start();
        resources = UnityEngine.Object.FindObjectOfType<ResourcesManager>();
        manager = resources.AssetsBundlesManager;
        // Every test starts with the lobby's bundles already loaded.
        Game.PlayUntil(() => !manager.IsAssetBundleNeedToBeLoaded("lobby"));
    }

    [Fact]
    public void ASceneInheritsTheGameFlowsListUnlessItSkipsIt()
    {
        var flow = GameContext.GameFlow;
        // Scenes list the game flow's bundles first, then their own.
        Assert.Equal(new[] { "common", "ui", "lobby_ui", "texts" }, flow.Lobbies[0].Scene.GetAllAssetBundles());
        Assert.Equal(new[] { "common" }, flow.Minigames[0].Scene.GetAllAssetBundles());
        Assert.Equal(new[] { "common", "ui" }, flow.Games[0].Scene.GetAllAssetBundles());
    }

    [Fact]
    public void TheMapFindsBundlesByNameByTheMostSpecificPathAndByUrl()
    {
        var map = manager.AssetBundlesMap;
        string relativePath;
        // The most specific included path wins: UI/Lobby goes to lobby_ui rather than ui. The
        // relative path comes back lowercased.
        Assert.Equal("lobby_ui", map.FindBundleByPath("UI/Lobby/LobbyBackground", out relativePath).Name);
        Assert.Equal("lobbybackground", relativePath);
        // Path matching ignores case.
        Assert.Equal("ui", map.FindBundleByPath("ui/Button", out relativePath).Name);
        // A path that no bundle includes gives null, whereas an unknown name throws.
        Assert.Null(map.FindBundleByPath("Sounds/Spin", out relativePath));
        Assert.Equal(Game.Server + "/bundles/ui.bundle", map.FindBundleByName("ui").GetUrl());

        var url = Game.Server + "/bundles/extra.bundle";
        // A url not in the map becomes a bundle named by itself.
        Assert.Equal(url, manager.GetAssetBundleNameByUrl(url, 2));
        Assert.Equal(url, map.FindBundleByName(url).GetUrl());
        Assert.Throws<InvalidOperationException>(() => map.FindBundleByName("sounds"));
    }

    [Fact]
    public void ADuplicateBundleNameThrows()
    {
        var config = new AssetBundlesConfigData();
        config.AssetBundles.Add(new AssetBundleData(null) { Name = "ui", IncludeAssets = new[] { "UI" } });
        config.AssetBundles.Add(new AssetBundleData(null) { Name = "ui", IncludeAssets = new[] { "Hud" } });
        // The map refuses a repeated name when it is built.
        Assert.Throws<InvalidOperationException>(() => new AssetBundlesMap(config));
    }

    [Fact]
    public void ABundleDownloadsOnceThroughTheCacheWithProgress()
    {
        var loaded = new List<LoadAssetBundleEventArgs>();
        var progress = 0;
        manager.AssetBundleLoaded += (sender, e) => loaded.Add(e);
        manager.AssetBundleLoadProgress += (sender, e) => progress++;
        Assert.True(manager.IsAssetBundleNeedToBeLoaded("dragon"));
        manager.LoadAssetBundle("dragon");
        // A second load while the first is pending raises no second Loaded event.
        manager.LoadAssetBundle("dragon");
        Game.PlayUntil(() => loaded.Count > 0);
        // Extra time so that a late second event would be caught.
        Game.Play(0.3f);

        Assert.Single(loaded);
        Assert.Null(loaded[0].Error);
        Assert.True(progress > 0);
        Assert.False(manager.IsAssetBundleNeedToBeLoaded("dragon"));
        Assert.True(Caching.IsVersionCached(Game.Server + "/bundles/dragon.bundle", 1));
    }

    [Fact]
    public void LocalBundlesAndInDebugAllBundlesComeFromStreamingAssets()
    {
        // common is gone from the server yet loads, so local bundles come from streaming assets.
        // dragon loads from there only with debug set.
        File.Delete(Path.Combine(Game.Folder, "server", "bundles", "common.bundle"));
        File.Move(Path.Combine(Game.Folder, "server", "bundles", "dragon.bundle"), Path.Combine(Application.streamingAssetsPath, "dragon.bundle"));
        var errors = new List<string>();
        manager.AssetBundleLoaded += (sender, e) => errors.Add(e.Error);
        manager.UnloadBundle("common");
        manager.LoadAssetBundle("common");
        Game.PlayUntil(() => errors.Count == 1);
        Configuration.Instance.debug = true;
        manager.LoadAssetBundle("dragon");
        Game.PlayUntil(() => errors.Count == 2);
        Assert.Equal(new string[] { null, null }, errors);
    }

    [Fact]
    public void AFailedDownloadReportsItsError()
    {
        File.Delete(Path.Combine(Game.Folder, "server", "bundles", "dragon.bundle"));
        LoadAssetBundleEventArgs loaded = null;
        manager.AssetBundleLoaded += (sender, e) => loaded = e;
        manager.LoadAssetBundle("dragon");
        Game.PlayUntil(() => loaded != null);
        Assert.NotEmpty(loaded.Error);
        Assert.True(Game.Called("SendEvent(Failed to load asset bundle, 120)"));
        // A failed bundle is still marked as needing a load, so the next load tries again.
        Assert.True(manager.IsAssetBundleNeedToBeLoaded("dragon"));
    }

    [Fact]
    public void AssetsAreReadOutOfLoadedBundlesUntilTheyAreUnloaded()
    {
        var background = manager.LoadAssetFromAssetBundle("UI/Lobby/LobbyBackground");
        Assert.Equal("lobbybackground", background.name);
        Assert.Null(manager.LoadAssetFromAssetBundle("UI/Lobby/Missing"));
        Assert.NotNull(manager.LoadAssetFromAssetBundleAsync("Button", "ui", typeof(UnityEngine.Object)).asset);
        // An async load from a bundle that is not loaded gives no request at all.
        Assert.Null(manager.LoadAssetFromAssetBundleAsync("DragonScene", "dragon", typeof(UnityEngine.Object)));

        manager.UnloadBundle("lobby_ui");
        // Uses == rather than Assert.Null, because a destroyed UnityEngine.Object compares equal
        // to null while the reference itself remains.
        Assert.True(background == null);
        Assert.Null(manager.LoadAssetFromAssetBundle("UI/Lobby/LobbyBackground"));
        manager.UnloadBundles();
        Assert.Empty(manager.loadedBundles);
    }

    [Fact]
    public void PreloadCachesTheBundlesInOrderAsTheLevelAllows()
    {
        Game.PlayUntil(() => IsCached("viking_splash"));
        foreach (var name in new[] { "offers_ads", "offers_coins", "offers_extra", "lobby", "wheel", "pharaoh", "pharaoh_splash", "viking" })
            Assert.True(IsCached(name));
        // A bundle already cached needs no preload.
        Assert.False(manager.IsNeedToPreloadAssetBundle("viking"));
        Game.Play(1f);
        // At the starting level, dragon is not preloaded even after time passes. Level 7 allows
        // it.
        Assert.False(IsCached("dragon"));

        GameContext.GameLogic.Diamonds.CurrentLevel = 7;
        Game.PlayUntil(() => IsCached("dragon_splash"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PreloadWaitsForTheNetworkAndForCanPreload(bool offline)
    {
        if (offline)
            Application.internetReachability = NetworkReachability.NotReachable;
        else
            manager.CanPreload = false;
        // Either an offline network or CanPreload false holds the preload back. Both are restored
        // before it resumes.
        Game.Play(5f);
        Assert.False(IsCached("offers_coins"));

        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        manager.CanPreload = true;
        Game.PlayUntil(() => IsCached("offers_coins"));
    }

    [Fact]
    public void AFailedPreloadIsTriedAgainAfterAMinute()
    {
        var wheel = Path.Combine(Game.Folder, "server", "bundles", "wheel.bundle");
        // With wheel missing its preload fails. After 53 seconds the bundles after it, such as
        // pharaoh, are still not cached, so the preload waits for the retry after a minute.
        File.Move(wheel, wheel + ".away");
        Game.PlayUntil(() => IsCached("offers_extra"));
        Game.Play(3f);
        File.Move(wheel + ".away", wheel);
        Game.Play(50f);
        Assert.False(IsCached("pharaoh"));
        Game.PlayUntil(() => IsCached("wheel"));
    }

    [Fact]
    public void TheActionLoadsEachNeededBundleThenRunsItsNextActions()
    {
        var action = new LoadAssetBundlesAction(new[] { "dragon", "dragon_splash" }, resources);
        Load(action);
        // Progress is 1 once every bundle is loaded.
        Assert.Equal(1f, action.Progress);
        Assert.False(resources.IsAssetBundleNeedToBeLoaded("dragon_splash"));

        // The lobby reloads as on a resume: the game logic at once, LevelLoaded once its bundles are
        // loaded, and at once when they already are.
        var scenes = BaseGenericSingleton<ScenesManager>.Instance;
        var lobbyLoaded = new List<bool>();
        scenes.LevelLoaded += () => lobbyLoaded.Add(Array.TrueForAll(new[] { "common", "ui", "lobby_ui", "texts", "lobby" }, name => !resources.IsAssetBundleNeedToBeLoaded(name)));
        manager.UnloadBundles();
        GameContext.GameLogic = null;
        scenes.LoadLobby(true, true);
        Assert.NotNull(GameContext.GameLogic);
        Assert.Empty(lobbyLoaded);
        Game.PlayUntil(() => lobbyLoaded.Count == 1);
        scenes.LoadLobby(true, true);
        Assert.Equal(new[] { true, true }, lobbyLoaded);
    }

    [Fact]
    public void AGameShowsTheDownloadPopupOnlyWhileItsBundlesLoad()
    {
        var game = GameContext.GameFlow.Games[0];
        var popup = BaseGenericSingleton<PopupsManager>.Instance.gameIsBeingDownloadedPopup.gameObject;
        var action = new LoadAssetBundlesAction(game, resources);
        action.Execute();
        // The popup shows at once when the game's bundles need loading, and hides when they are
        // done.
        Assert.True(popup.activeSelf);
        Load(action);
        Assert.False(popup.activeSelf);

        var cached = new LoadAssetBundlesAction(game, resources);
        // Bundles already loaded give Progress 1 from the constructor.
        Assert.Equal(1f, cached.Progress);
        Load(cached);
        Assert.False(popup.activeSelf);
    }

    [Fact]
    public void ANewLanguageSwitchesTheLocalizationBundles()
    {
        var localization = BaseGenericSingleton<LocalizationManager>.Instance;
        var raised = 0;
        localization.Localize += (sender, e) => raised++;
        localization.CurrentLanguage = Language.English;
        localization.CurrentLanguage = Language.Russian;
        manager.UnloadBundle("texts");
        // Only one of the two sets raises Localize.
        Assert.Equal(1, raised);
        Assert.EndsWith("texts_Russian.bundle", manager.AssetBundlesMap.FindBundleByName("texts").GetUrl());
        Assert.True(manager.IsAssetBundleNeedToBeLoaded("texts"));
        // The voices bundle is left untouched by the language change.
        Assert.False(manager.IsAssetBundleNeedToBeLoaded("voices"));
    }

    private bool IsCached(string name)
    {
        return Caching.IsVersionCached(manager.AssetBundlesMap.FindBundleByName(name).GetUrl(), 1);
    }

    private static void Load(LoadAssetBundlesAction action)
    {
        var done = false;
        // Replaces the action's NextActions with a done flag, then runs frames until the flag is
        // set.
        action.NextActions = new ExecutingAction[] { new FunctionalityAction(() => done = true) };
        action.Execute();
        Game.PlayUntil(() => done);
    }
}
