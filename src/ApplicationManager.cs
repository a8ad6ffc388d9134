/*
 * Tracks the app session, counts launches, remembers the first launch date, and picks the
 * monetization mode and minigame flow from a remote config. UniqueAwake raises the persisted
 * launch counter, stores the launch date on first run, saves both and sends a launch-day event.
 * Start then raises SessionStart, waits each frame until SlibBridge is ready, and reads the
 * additional config through it. SessionStatus is the single switch behind the SessionStart and
 * SessionEnd events: Start sets it true and application quit sets it false. Pause handling applies
 * only to the Hybrid game type.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class ApplicationManager : BaseGenericSingleton<ApplicationManager>
{
    public event System.Action SessionEnd;
    public event System.Action SessionStart;

    public enum Mode
    {
        prch = 0,
        ads = 1
    }

    public Mode CurrentMode { get; private set; }

	/// <summary>
	/// Counts whole UTC days since the first launch, starting at 1. On the launch day itself the
	/// span is under one day, so Day is 1; 36 hours later the span is 1.5 days, .Days gives 1, and
	/// Day is 2.
	/// </summary>
	public int Day { get { return (System.DateTime.UtcNow - LaunchDay).Days + 1; } }
    public System.DateTime LaunchDay { get; private set; }

	public int LaunchNumber { get; set; }


    public bool QuitOnPause { get; set; }

    private bool isPaused;

    private     bool sessionStatus;

    /// <summary>
    /// The setter raises an event only when the value actually changes. Setting the same value
    /// again, such as false on a second quit, does nothing.
    /// </summary>
    public bool SessionStatus
    {
        get { return sessionStatus; }
        set
        {
            if (sessionStatus != value)
            {
                sessionStatus = value;

                if (sessionStatus)
                    OnSessionStart();
                else
                    OnSessionEnd();
            }

        }
    }

    /// <summary>
    /// isPaused makes the resume branch run only after this handler has seen a pause, so an unpause
    /// callback with no pause before it is ignored. UniqueAwake sets QuitOnPause to true, so a
    /// pause quits the app unless other code clears that flag first.
    /// </summary>
    protected void OnApplicationPause(bool pause)
    {
        if (Configuration.Instance.gameType == GameType.Hybrid)
        {
            if (pause)
            {
                isPaused = true;
                if (QuitOnPause)
                    Quit();
            }
            else if (isPaused)
            {
                isPaused = false;

                BaseGenericSingleton<Offers.OffersManager>.Instance.EnterToOfferLocation(ScenarioLocation.Unpause, 0);

                // The game logic reference is cleared and the lobby reloaded only when RefreshData
                // returns true. Otherwise the resumed session carries on as it was.
                if (PersistenceManager.RefreshData())
                {
                    GameContext.GameLogic = null;
                    BaseGenericSingleton<ScenesManager>.Instance.LoadLobby(true, true);
                }

            }
        }
    }

    protected void OnApplicationQuit()
    {
        SessionStatus = false;
    }

    /// <summary>
    /// Runs as a coroutine. The session starts at once, but the config is read only after
    /// SlibBridge reports ready, because SetApplicationMode gets its config from SlibBridge.
    /// </summary>
    protected System.Collections.IEnumerator Start()
    {
        SessionStatus = true;

        while (!SlibBridge.IsComponentReady())
            yield return null;

        SetApplicationMode();
    }

    public void Quit()
    {
        Application.Quit();
    }

    protected override void UniqueAwake()
    {
        base.UniqueAwake();
        Application.runInBackground = true;
        QuitOnPause = true;

        // Both values are set before Save so that one save writes them together. Day is read after
        // InitializeLaunchDay, so on a first launch the event name is launch_day_1.
        InitializeLaunchNumber();
        InitializeLaunchDay();

        PersistenceManager.Save();

        SlibBridge.SendAfEvent(string.Format("launch_day_{0}", Day), string.Empty);
    }

    /// <summary>
    /// On the first run the current UTC time is stored as an invariant-culture string. Later runs
    /// parse it back with the same culture. If parsing fails, this run uses now as the launch day,
    /// so Day is 1, and the stored string is left as it is.
    /// </summary>
    private void InitializeLaunchDay()
    {
        System.DateTime now = System.DateTime.UtcNow;
        System.DateTime result;
        string launchDay = PersistenceManager.GetString("LaunchDay", string.Empty);

        if(launchDay == string.Empty)
        {
            result = now;
            var launchDayString = now.ToString(System.Globalization.CultureInfo.InvariantCulture);
            PersistenceManager.SetString("LaunchDay", launchDayString);
        }
        else if (!System.DateTime.TryParse(launchDay, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out result))
        {
            result = now;
        }
        LaunchDay = result;
    }

    private void InitializeLaunchNumber()
    {
        // The default of 0 means the first launch counts as 1. The new value is persisted by the
        // Save in UniqueAwake.
        int number = PersistenceManager.GetInt("LaunchNumber", 0);
        number++;
        PersistenceManager.SetInt("LaunchNumber", number);
        LaunchNumber = number;
    }

    private void OnSessionEnd()
    {

        if (SessionEnd != null)
            SessionEnd();
    }

    private void OnSessionStart()
    {

        if (SessionStart != null)
            SessionStart();
    }

    /// <summary>
    /// Runs only while WasAdPartSet is 0, then sets that flag and saves. The flow is therefore
    /// chosen once and later launches skip this step. adpart is compared against a 0–100 roll: with
    /// "30" there is about a 30% chance of AdAndCoins. A missing or non-integer adpart becomes 0,
    /// which always gives Coins.
    /// </summary>
    private void SetAdPart(System.Collections.Generic.Dictionary<string, string> config)
    {
        if (PersistenceManager.GetInt("WasAdPartSet", 0) == 0)
        {
            int adPart;
            string adPartString;
            if (!config.TryGetValue("adpart", out adPartString) || !int.TryParse(adPartString, out adPart))
                adPart = 0;

            MinigamesMode mode;
            if (adPart != 0 && Random.Range(0f, 100f) < adPart)
            {
                mode = MinigamesMode.AdAndCoins;
                SlibBridge.SendEvent("ad_flow", 0);
            }
            else
            {
                mode = MinigamesMode.Coins;
                SlibBridge.SendEvent("purchases_flow", 0);
            }

            GameContext.GameLogic.MinigamesMode = mode;

            PersistenceManager.SetInt("WasAdPartSet", 1);
            PersistenceManager.Save();
        }
    }

    /// <summary>
    /// With an empty config, the Coins flow is applied on every launch whatever WasAdPartSet says,
    /// and CurrentMode keeps its default value, prch (0).
    /// </summary>
    private void SetApplicationMode()
    {
        string configjson = SlibBridge.GetAdditionalConfig();

        if (!string.IsNullOrEmpty(configjson))
        {
            JSONSerializer json = new JSONSerializer();
            var config = json.Deserialize<System.Collections.Generic.Dictionary<string, string>> (configjson);

            SetMode(config);

            SetAdPart(config);
        }
        else
        {
            GameContext.GameLogic.MinigamesMode = MinigamesMode.Coins;
            SlibBridge.SendEvent("purchases_flow", 0);
            SlibBridge.SendEvent("Failed to GetAdditionalConfig", 0);
        }
    }

    /// <summary>
    /// A missing mode key or an unrecognised value leaves CurrentMode unchanged.
    /// </summary>
    private void SetMode(System.Collections.Generic.Dictionary<string, string> config)
    {
        string mode;
        if (config.TryGetValue("mode", out mode))
        {
            switch (mode)
            {
                case "prch":
                    CurrentMode = Mode.prch;
                    break;
                case "ads":
                    CurrentMode = Mode.ads;
                    break;
            }
        }
    }
}
