using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class ApplicationManagerTests
{
    public ApplicationManagerTests()
    {
        // The managers and PersistenceManager hold static state, so each test starts from a reset.
        Game.Reset();
    }

    [Fact]
    public void EachLaunchIsCountedAndSentWithItsDay()
    {
        Game.Start();
        Assert.Equal(1, ApplicationManager.Instance.LaunchNumber);
        // The first launch sends day 1, with an empty second argument.
        Assert.True(Game.Called("SendAF_Event(launch_day_1, )"));

        Game.Restart();
        // A second start on the same day counts launch 2 but stays on day 1.
        Game.Start();
        Assert.Equal(2, ApplicationManager.Instance.LaunchNumber);
        Assert.Equal(1, ApplicationManager.Instance.Day);
    }

    [Theory]
    [InlineData(-3, 4)]
    [InlineData(null, 1)]
    public void TheStoredLaunchDayIsReadBackAndAnUnparsableOneGivesNow(int? daysAgo, int day)
    {
        // A launch day three days back gives day 4, counting the launch day as day 1. An
        // unparsable date counts as today, giving day 1.
        var launchDay = daysAgo.HasValue ? DateTime.UtcNow.AddDays(daysAgo.Value).ToString(CultureInfo.InvariantCulture) : "not a date";
        PersistenceManager.SetString("LaunchDay", launchDay);
        PersistenceManager.Save();
        Game.Restart();
        Game.Start();
        Assert.Equal(day, ApplicationManager.Instance.Day);
    }

    [Fact]
    public void SessionsStartAndEndOnlyOnARealChange()
    {
        int starts = 0, ends = 0;
        new GameObject("Main").AddComponent<Bootstrap>();
        ApplicationManager.Instance.SessionStart += () => starts++;
        ApplicationManager.Instance.SessionEnd += () => ends++;
        Game.Play(0.5f);
        // The second quit must not raise another end.
        Host.SendMessageToAll("OnApplicationQuit");
        Host.SendMessageToAll("OnApplicationQuit");
        Assert.Equal(1, starts);
        Assert.Equal(1, ends);
    }

    [Fact]
    public void TheRemoteConfigSetsTheModeAndTheAdPartOncePerInstall()
    {
        // The remote config is applied once per install. The second start, with adpart 0, keeps
        // AdAndCoins and sends no purchases_flow event.
        AndroidJavaClass.answers["GetAdditionalConfig"] = "{mode: 'ads', adpart: 100}";
        Game.Start();
        Assert.Equal(ApplicationManager.Mode.ads, ApplicationManager.Instance.CurrentMode);
        Assert.Equal(MinigamesMode.AdAndCoins, GameContext.GameLogic.MinigamesMode);
        Assert.True(Game.Called("SendEvent(ad_flow, 0)"));

        AndroidJavaClass.answers["GetAdditionalConfig"] = "{adpart: 0}";
        Game.Restart();
        Game.Start();
        Assert.Equal(MinigamesMode.AdAndCoins, GameContext.GameLogic.MinigamesMode);
        Assert.False(Game.Called("SendEvent(purchases_flow, 0)"));
    }

    [Theory]
    [InlineData("", ApplicationManager.Mode.prch)]
    [InlineData("{mode: 'ads'}", ApplicationManager.Mode.ads)]
    [InlineData("{mode: 'video', adpart: 'half'}", ApplicationManager.Mode.prch)]
    public void NoOrAMissingOrNonNumericAdPartGivesCoinsAndAnUnknownModeLeavesPrch(string config, ApplicationManager.Mode mode)
    {
        AndroidJavaClass.answers["GetAdditionalConfig"] = config;
        Game.Start();
        Assert.Equal(mode, ApplicationManager.Instance.CurrentMode);
        Assert.Equal(MinigamesMode.Coins, GameContext.GameLogic.MinigamesMode);
        Assert.True(Game.Called("SendEvent(purchases_flow, 0)"));
        // Only an empty config reports the failure event.
        Assert.Equal(config == "", Game.Called("SendEvent(Failed to GetAdditionalConfig, 0)"));
    }

    [Fact]
    public void APauseQuitsWhenQuitOnPauseIsSet()
    {
        Game.Start();
        Host.SendMessageToAll("OnApplicationPause", true);
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void AResumeEntersTheUnpauseOffersAndReloadsTheLobbyOnChangedData()
    {
        Game.Start();
        // The pause test shows that QuitOnPause starts set, so it is cleared here to test a
        // resume.
        ApplicationManager.Instance.QuitOnPause = false;
        var gameLogic = GameContext.GameLogic;
        Host.SendMessageToAll("OnApplicationPause", true);
        Host.SendMessageToAll("OnApplicationPause", false);
        Assert.True(Game.Called("SendOfferEvent(special, first_day_offer, Unpause, 0)"));
        // Unchanged persisted data keeps the same GameLogic object.
        Assert.Same(gameLogic, GameContext.GameLogic);

        // Writing the file directly makes RefreshData report a change, so the lobby reloads with a
        // new GameLogic that reads level 5.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "persistence.json"), "{CurrentLevel: '5'}");
        Host.SendMessageToAll("OnApplicationPause", true);
        Host.SendMessageToAll("OnApplicationPause", false);
        Assert.Equal(5, GameContext.GameLogic.Diamonds.CurrentLevel);
        Assert.False(Host.QuitRequested);
    }

    [Fact]
    public void AGameTypeOtherThanHybridIgnoresPause()
    {
        Game.Start();
        // Only a hybrid game type reacts to a pause.
        Configuration.Instance.gameType = GameType.Slots;
        Host.SendMessageToAll("OnApplicationPause", true);
        Assert.False(Host.QuitRequested);
    }

    [Fact]
    public void RefreshDataIsFalseWithoutAChange()
    {
        PersistenceManager.SetInt("LaunchNumber", 7);
        PersistenceManager.Save();
        // The file matches the snapshot taken by Save, so nothing counts as changed.
        Assert.False(PersistenceManager.RefreshData());
        Assert.Equal(7, PersistenceManager.GetInt("LaunchNumber", 0));
    }
}
