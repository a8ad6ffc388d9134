/*
 * Tests SlibBridge against a scripted AndroidJavaClass: its answers dictionary sets what each
 * native method returns, and its calls list records each call as the Bridge prefix followed by the
 * method and its arguments. Removing an answer makes that native call fail, a null answer lets a
 * void call succeed, and 0 or 1 answers read as booleans. Each test starts from a reset, started
 * game, drives the bridge or the game through Game and Host, then checks the returned values and
 * the recorded calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Symphony.Unity.Common.Networking;
using UnityEngine;
using Xunit;

public class SlibBridgeTests
{
    /// <summary>
    /// Every recorded call begins with this prefix, so tests cut its length off to compare only
    /// text such as "SendEvent(bet_5, 0)".
    /// </summary>
    private const string Bridge = "com.lanrizo.slib.Bridge.";

    /// <summary>
    /// xUnit builds a new instance for every test, so each test begins with Reset followed by
    /// Start.
    /// </summary>
    public SlibBridgeTests()
    {
        Game.Reset();
        Game.Start();
    }

    private static SlibBridge Slib
    {
        get { return SlibBridge.Instance; }
    }

    [Fact]
    public void ReadinessNeedsGtmAndForHybridGamesTheHybridConfiguration()
    {
        Assert.True(SlibBridge.IsComponentReady());
        // While the game is hybrid, an answer of 0 here makes the bridge not ready; switching to
        // Slots then makes this answer irrelevant.
        AndroidJavaClass.answers["IsHCNF_Ready"] = 0;
        Assert.False(SlibBridge.IsComponentReady());
        Configuration.Instance.gameType = GameType.Slots;
        Assert.True(SlibBridge.IsComponentReady());
        // Without an answer the native GTM check fails, readiness is false and the failure is
        // reported as an event with code 100.
        AndroidJavaClass.answers.Remove("IsGTMReady");
        Assert.False(SlibBridge.IsComponentReady());
        Assert.True(Game.Called("SendEvent(error during slib bridge function call, 100)"));
    }

    [Fact]
    public void TheEditorMakesNoNativeCall()
    {
        // In the editor the bridge returns defaults (ready, empty locale) and records no native
        // call at all.
        Application.isEditor = true;
        AndroidJavaClass.calls.Clear();
        Assert.True(SlibBridge.IsSyncReady());
        Assert.Equal("", Slib.GetLocale());
        SlibBridge.SendEvent("spin");
        Assert.Empty(AndroidJavaClass.calls);
    }

    [Fact]
    public void AFailingSendEventDoesNotReportItselfButOtherCallsDo()
    {
        // The single recorded call shows that a failing SendEvent does not go on to report its own
        // failure through SendEvent again.
        AndroidJavaClass.answers.Remove("SendEvent");
        AndroidJavaClass.calls.Clear();
        SlibBridge.SendEvent("spin");
        Assert.Single(AndroidJavaClass.calls);
        Assert.Equal("", Slib.GetLocale());
        Assert.True(Game.Called("SendEvent(error during slib bridge function call, 100)"));
    }

    [Fact]
    public void EventsAndConfigsGoThroughTheNativeLibrary()
    {
        var getters = new Dictionary<string, Func<string>>
        {
            { "GetAdditionalConfig()", SlibBridge.GetAdditionalConfig },
            { "GetLocale()", Slib.GetLocale },
            { "GetOD_OITM(buy_coins)", () => Slib.GetOfferData("buy_coins") },
            { "GetOD_LC(Unpause)", () => Slib.GetOD_LC("Unpause") },
            { "GetOD_PLC()", Slib.GetPriceLocalizations },
            { "GetOD_PFC()", Slib.GetPriceFlows },
            { "GetOD_TC()", Slib.GetTiersConfig },
            { "GetOD_OPLC()", Slib.GetOffersPool },
            { "GetGHCNF()", Slib.GetGhcnf }
        };
        foreach (var getter in getters)
        {
            // The native method name is the key up to the parenthesis, e.g.
            // "GetOD_OITM(buy_coins)" gives "GetOD_OITM", answered with "GetOD_OITM answer".
            var method = getter.Key.Split('(')[0];
            AndroidJavaClass.answers[method] = method + " answer";
            Assert.Equal(method + " answer", getter.Value());
            Assert.True(Game.Called(getter.Key));
        }

        // A null answer lets this void call succeed, and the 1 for Is_SlotMode reads as true.
        AndroidJavaClass.answers["PushGHCNF"] = null;
        AndroidJavaClass.answers["Is_SlotMode"] = 1;
        AndroidJavaClass.calls.Clear();
        SlibBridge.SendEventFormat("bet_{0}", 5);
        SlibBridge.SendAfEvent("purchase", "1.99");
        SlibBridge.SendOfferEvent("special", "first_day_offer", "show", 1);
        Slib.PushGhcnf("data");
        Assert.True(Slib.IsSlotMode());
        // SendEventFormat turns "bet_{0}" with 5 into "bet_5", and SendAfEvent issues SendAF_Event
        // followed by a plain SendEvent of the same name.
        Assert.Equal(new[] { "SendEvent(bet_5, 0)", "SendAF_Event(purchase, 1.99)", "SendEvent(purchase, 0)", "SendOfferEvent(special, first_day_offer, show, 1)", "PushGHCNF(data)", "Is_SlotMode()" }, AndroidJavaClass.calls.ConvertAll(c => c.Substring(Bridge.Length)));
    }

    [Fact]
    public void TheHybridConfigurationIsLoggedInWholeChunks()
    {
        // With 250 characters, two full 100-character chunks match the pattern, while the last 50
        // characters do not.
        AndroidJavaClass.answers["GetHCNF"] = new string('x', 250);
        var log = new StringWriter();
        // Console output is captured for the call and then restored so later tests write normally.
        var output = Console.Out;
        Console.SetOut(log);
        var configuration = Slib.GetHybridConfiguration();
        Console.SetOut(output);
        Assert.Equal(250, configuration.Length);
        Assert.Equal(2, Regex.Matches(log.ToString(), "HybridConfiguration: x{100}" + Environment.NewLine).Count);
    }

    [Fact]
    public void TheOffersManagerTakesItsConfigurationFromTheBridge()
    {
        // By the time the game has started, the offers manager is already initialized and lists
        // its asset bundles.
        var offers = BaseGenericSingleton<Offers.OffersManager>.Instance;
        Assert.True(offers.Initialized);
        Assert.Equal(new[] { "offers_ads", "offers_coins", "offers_extra" }, offers.AssetBundles);
        AndroidJavaClass.answers["GetOD_TC"] = "{items: {tier_1: 10}}";
        Assert.Equal("{items: {tier_1: 10}}", Slib.GetOffersConfiguration().TiersConfig);
        // Entering the Unpause location with 1 sends an offer event that carries the location
        // name.
        offers.EnterToOfferLocation(ScenarioLocation.Unpause, 1);
        Assert.True(Game.Called("SendOfferEvent(special, first_day_offer, Unpause, 1)"));
    }

    [Fact]
    public void TheSyncGameIsPreloadedAtStartOnResumeAndOnLevelLoad()
    {
        // PlayUntil advances the game until sync data is ready; the default answers describe a
        // game named Pharaoh with a 64-wide icon and a 180-high splash.
        Game.PlayUntil(() => Slib.IsSyncDataReady(true, true));
        var info = Slib.LastSyncInfo;
        Assert.Equal("Pharaoh", info.name);
        Assert.Equal(64, info.texture.width);
        Assert.Equal(180, info.splashTexture.height);

        // Launching clears readiness and keeps the same info object, but its texture is released,
        // hence the Unity null comparison.
        Slib.LaunchSync(true);
        Assert.True(Game.Called("LaunchSync()"));
        Assert.False(Slib.IsSyncDataReady(false, false));
        Assert.Same(info, Slib.LastSyncInfo);
        Assert.True(info.texture == null);

        // QuitOnPause is off so the pause does not quit, and IsSyncReady at 0 makes the resume ask
        // the device to preload.
        ApplicationManager.Instance.QuitOnPause = false;
        AndroidJavaClass.answers["IsSyncReady"] = 0;
        AndroidJavaClass.calls.Clear();
        Host.SendMessageToAll("OnApplicationPause", true);
        Host.SendMessageToAll("OnApplicationPause", false);
        Assert.True(Game.Called("PreloadSync()"));
        Host.SendMessageToAll("OnApplicationPause", true);
        Host.SendMessageToAll("OnApplicationPause", false);
        // After the second pause and resume the device reports ready, so a new info object
        // replaces the old one.
        AndroidJavaClass.answers["IsSyncReady"] = 1;
        Game.PlayUntil(() => Slib.IsSyncDataReady(true, true));
        Assert.NotSame(info, Slib.LastSyncInfo);
        // Another 1.5 seconds of play still leaves one GetAdditionalSyncInfo call, so the info is
        // fetched once per preload.
        Game.Play(1.5f);
        Assert.Single(AndroidJavaClass.calls, call => call.EndsWith("GetAdditionalSyncInfo()"));

        Slib.LaunchSync(false);
        AndroidJavaClass.calls.Clear();
        // Loading the lobby after a launch also leads to PreloadSync.
        BaseGenericSingleton<ScenesManager>.Instance.LoadLobby(false, false);
        Game.PlayUntil(() => Game.Called("PreloadSync()"));
    }

    [Theory]
    [InlineData("", new[] { 112 })]
    [InlineData("{name: ", new[] { 113 })]
    [InlineData("{iconUrl: 'nowhere.png'}", new[] { 114 })]
    public void AnEmptyOrBrokenSyncInfoFallsBackToTheDefaults(string info, int[] events)
    {
        AndroidJavaClass.answers["GetAdditionalSyncInfo"] = info;
        Game.PlayUntil(() => Slib.IsSyncDataReady(true, true));
        Assert.Same(Slib.defaultTexture, Slib.LastSyncInfo.texture);
        Assert.Same(Slib.defaultSplash, Slib.LastSyncInfo.splashTexture);
        Assert.Equal("DefaultGame", Slib.LastSyncInfo.name);
        // Each code must appear in the recorded calls exactly when it is listed for the case.
        foreach (var code in new[] { 112, 113, 114 })
            Assert.Equal(Array.IndexOf(events, code) >= 0, AndroidJavaClass.calls.Exists(c => c.EndsWith(", " + code + ")")));
    }

    [Fact]
    public void TheBetAdTargetIsPersistedAndRegenerated()
    {
        // After start the bet ad target level is stored as 2.
        Assert.Equal(2, PersistenceManager.GetInt("NextLevelBetAd", -1));
        Assert.False(Slib.IsNeedToShowBetAd());
        // At level 3 regeneration stores target 4 and a progress fraction between 0.1 and 0.9.
        GameContext.GameLogic.Diamonds.CurrentLevel = 3;
        Slib.RegenerateBetAd();
        Assert.Equal(4, PersistenceManager.GetInt("NextLevelBetAd", -1));
        Assert.InRange(PersistenceManager.GetFloat("NextLevelProgressBetAd", 0f), 0.1f, 0.9f);

        Assert.False(Slib.IsNeedToShowAdAfterStart);
        AndroidJavaClass.answers["IsNotificationSync"] = 1;
        // IsNotificationSync is read at start, so a restart is needed before the flag shows.
        Game.Restart();
        Game.Start();
        Assert.True(Slib.IsNeedToShowAdAfterStart);
    }

    [Theory]
    [InlineData(3, 0.40f, false)]
    [InlineData(3, 0.42f, true)]
    [InlineData(4, 0f, true)]
    public void TheBetAdIsDueAtTheTargetsProgressAndPastIt(int level, float progress, bool due)
    {
        PersistenceManager.SetInt("NextLevelBetAd", 3);
        PersistenceManager.SetFloat("NextLevelProgressBetAd", 0.42f);
        // Values are saved before the restart so they are loaded back from persistence.
        PersistenceManager.Save();
        Game.Restart();
        Game.Start();
        GameContext.GameLogic.Diamonds.CurrentLevel = level;
        GameContext.GameLogic.Diamonds.LevelProgress = progress;
        Assert.Equal(due, Slib.IsNeedToShowBetAd());
    }

    [Theory]
    [InlineData(0, 2)]
    [InlineData(5, 5)]
    public void TheFirstBetAdTargetIsNeverBelowLevelTwo(int level, int target)
    {
        // The first restart sets up persistence, and the second starts from the stored level:
        // level 0 gives target 2, level 5 gives 5.
        Game.Restart();
        PersistenceManager.SetInt("CurrentLevel", level);
        PersistenceManager.Save();
        Game.Restart();
        Game.Start();
        Assert.Equal(target, PersistenceManager.GetInt("NextLevelBetAd", -1));
    }

    [Fact]
    public void AssetCachingAsksTheDeviceAndReportsItsAnswer()
    {
        var url = Game.Server + "/images/icon.png";
        // A null answer lets the native CacheAsset call succeed with nothing to return.
        AndroidJavaClass.answers["CacheAsset"] = null;
        AndroidJavaClass.answers["GetAsset_URL"] = "file:///data/icon.png";
        var cached = new List<CacheAssetData>();
        Slib.AssetCached += cached.Add;
        Slib.CacheAsset("icon", url);
        Assert.True(Game.Called("CacheAsset(icon, " + url + ")"));

        // Each message is parsed and raised through AssetCached in order; the second has no
        // success flag and carries a reason, so it is an error.
        Slib.OnAssetLoaded("{asset_name: 'icon', asset_url: 'file:///data/icon.png', asset_success: true}");
        Slib.OnAssetLoaded("{asset_name: 'splash', asset_reason: 'no space'}");
        Assert.Equal("file:///data/icon.png", cached[0].LocalUrl);
        Assert.False(cached[0].HasError);
        Assert.Equal("no space", cached[1].Error);
        Assert.True(cached[1].HasError);
        Assert.Equal("file:///data/icon.png", Slib.GetAssetLocalUrl("icon"));
    }

    [Fact]
    public void HybridAppCallsReachTheDevice()
    {
        AndroidJavaClass.answers["GetSyncSlot"] = "com.next";
        AndroidJavaClass.answers["GetUnorderedSync"] = "com.a;com.b";
        AndroidJavaClass.answers["IsSyncSlotAvailable"] = 1;
        AndroidJavaClass.answers["GetPackageName"] = "com.slots";
        AndroidJavaClass.answers["IsNotificationSync"] = 1;
        foreach (var method in new[] { "LaunchPckg", "LaunchRater", "LevelTwoAcheved" })
            AndroidJavaClass.answers[method] = null;
        // The hybrid lookups return the GetSyncSlot and GetUnorderedSync answers as given.
        Assert.Equal("com.next", Slib.GetHybridSecretPortal("com.slots"));
        Assert.Equal("com.a;com.b", Slib.GetHybridUnorderedSecretPortals("com.slots"));
        Assert.True(Slib.IsSyncSlotAvailable());
        Assert.Equal("com.slots", SlibBridge.GetPackageName());
        Assert.True(SlibBridge.IsNotificationSync());
        Assert.False(SlibBridge.IsTvMode());

        AndroidJavaClass.calls.Clear();
        // Launching a package first sends a cold start event named after that package, then the
        // native launch.
        Slib.LaunchPckg("com.next");
        SlibBridge.LaunchRater();
        SlibBridge.LevelTwoAcheved();
        Assert.Equal(new[] { "SendEvent(hybrid_app_cold_start_com.next, 0)", "LaunchPckg(com.next)", "LaunchRater()", "LevelTwoAcheved()" }, AndroidJavaClass.calls.ConvertAll(c => c.Substring(Bridge.Length)));
    }
}
