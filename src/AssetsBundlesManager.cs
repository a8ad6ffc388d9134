/*
 * Downloads, holds and unloads Unity AssetBundles described by an AssetBundlesConfigData.
 * Initialize builds the AssetBundlesMap and starts a background preload coroutine. That coroutine
 * waits for the game systems to be ready, then warms the cache one bundle at a time, gated on
 * player level, network reachability, CanPreload and the absence of active downloads.
 * LoadAssetBundle starts a Download coroutine, which reuses the in-flight preload loader when it
 * targets the same bundle. Download raises progress events each frame, stores the bundle by name
 * and raises AssetBundleLoaded. Assets are then read from loaded bundles by path or by name.
 * Language changes are forwarded to the map so localization bundles follow the current language.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Controllers.AssetBundles;
using Assets.Scripts.Controllers.AssetBundles.Entities;
using Slots.GameFlow;
using UnityEngine;
using System.Linq;
using NetworkReachability = UnityEngine.NetworkReachability;

public class AssetBundlesToPreload
{
	public string assetBundleName;
	/// <summary>
	/// The Diamonds level the player must reach before this bundle is preloaded.
	/// </summary>
	public int level;
}

/// <summary>
/// Shared between Preload and GetLoaderForDownloadBundle. needToLoad is set when a Download takes
/// over the preload's loader, which tells Preload not to dispose it.
/// </summary>
public class PreloadBundleInformation
{
    public string assetBundleName;
    public Loader www;
    public bool needToLoad;
}

public class AssetsBundlesManager : MonoBehaviour
{
	/// <summary>
	/// Names of loaded bundles, copied from assetBundles whenever UpdateDebugBundles runs.
	/// </summary>
	public string[] loadedBundles;

    public event EventHandler<LoadAssetBundleEventArgs> AssetBundleLoaded;
    public event EventHandler<LoadAssetBundleProgressEventArgs> AssetBundleLoadProgress;
    private AssetBundlesMap assetBundlesMap;
    private PreloadBundleInformation preloadBundleInformation;
    private AssetBundlesConfigData assetBundlesConfig;

    public AssetBundlesMap AssetBundlesMap
    {
        get
        {
            return assetBundlesMap;
        }
    }

    /// <summary>
    /// Names with a Download running. This blocks duplicate downloads and holds preloading back
    /// until the list is empty.
    /// </summary>
    private readonly List<string> loadingBundles = new List<string>();
    private readonly Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();

    public bool CanPreload { get; set; }
	
    #region MonoBehaviour
    protected void Awake()
    {
        CanPreload = true;
    }
    /// <summary>
    /// Start subscribes to language changes. Initialize also sets the language, because SetLanguage
    /// does nothing until the map exists.
    /// </summary>
    protected void Start()
    {
        var localizationManager = BaseGenericSingleton<LocalizationManager>.Instance;
        SetLanguage(localizationManager.CurrentLanguage);
        localizationManager.Localize += LocalizationManager_Localize;
    }	
	#endregion

    public void Initialize(AssetBundlesConfigData config)
    {
        Logger.Log("Initialization of asset bundles manager", Common.ASSET_BUNDLES);
        Logger.Log(config.ToString(), Common.ASSET_BUNDLES);

        assetBundlesMap = new AssetBundlesMap(config);
        assetBundlesConfig = config;

        var localizationManager = BaseGenericSingleton<LocalizationManager>.Instance;
        if (localizationManager != null)
            SetLanguage(localizationManager.CurrentLanguage);

        StartCoroutine(Preload());
    }

    /// <summary>
    /// Returns false for a bundle that is already loaded. Otherwise a plain bundle always needs
    /// loading, and a localization bundle needs it only if it supports the current language.
    /// FindBundleByName throws for unknown names.
    /// </summary>
    public bool IsAssetBundleNeedToBeLoaded(string assetBundleName)
    {
        bool result = false;
        if (!IsAssetBundleLoaded(assetBundleName))
        {
            var assetBundleData = assetBundlesMap.FindBundleByName(assetBundleName);
            var localizationBundleData = assetBundleData as LocalizationAssetBundleData;

            if (localizationBundleData != null)
            {
                string language = BaseGenericSingleton<LocalizationManager>.Instance.CurrentLanguage.ToString();
                result = localizationBundleData.IsSupportLanguage(language);
            }
            else
            {
                result = true;
            }
        }
        Logger.LogFormat("IsAssetBundleNeedToBeLoaded assetBundleName:{0}, result:{1}", Common.ASSET_BUNDLES, assetBundleName, result);
        return result;
    }

    /// <summary>
    /// True only when the bundle needs loading and the cache does not already hold its URL at this
    /// version.
    /// </summary>
    public bool IsNeedToPreloadAssetBundle(string assetBundleName)
    {
        if (IsAssetBundleNeedToBeLoaded(assetBundleName))
        {
            var bundle = assetBundlesMap.FindBundleByName(assetBundleName);
            return !Cache.IsVersionCached(bundle.GetUrl(), bundle.Version);
        }
        return false;
    }
    /// <summary>
    /// A bundle that is already loaded raises AssetBundleLoaded at once with no error. A bundle
    /// that is still downloading starts nothing new; the caller receives the event when the running
    /// download ends. Events are shared by all callers, so handlers need to check AssetBundleName.
    /// </summary>
    public void LoadAssetBundle(string assetBundleName)
    {
        if (IsAssetBundleLoaded(assetBundleName))
        {
            OnAssetBundleLoaded(new LoadAssetBundleEventArgs() { AssetBundleName = assetBundleName });
            return;
        }

        if (!loadingBundles.Contains(assetBundleName))
        {
            loadingBundles.Add(assetBundleName);

            var assetBundleData = AssetBundlesMap.FindBundleByName(assetBundleName);
            StartCoroutine(Download(assetBundleData));         
        }
    }

	/// <summary>
	/// Resolves the bundle through the path map. Returns null when no bundle matches the path or
	/// the matching bundle is not loaded yet.
	/// </summary>
	public UnityEngine.Object LoadAssetFromAssetBundle(string assetName)
	{
	    string relativeAssetPath;
	    var bundle = GetAssetBundleByPath(assetName, out relativeAssetPath);
		if (bundle != null)
			return bundle.Load(relativeAssetPath);

		return null;
	}

	/// <summary>
	/// Looks the bundle up by name. Returns null if it is not loaded.
	/// </summary>
	public AssetBundleRequest LoadAssetFromAssetBundleAsync(string assetName, string assetBundleName, Type type)
	{
        Logger.LogFormat("LoadAssetFromAssetBundleAsync assetBundleName: {0}, assetName: {1} ", Common.ASSET_BUNDLES, assetBundleName, assetName);
		AssetBundle assetBundle;
        return assetBundles.TryGetValue(assetBundleName, out assetBundle) ? assetBundle.LoadAsync(assetName, type) : null;
	}

    public void UnloadBundle(string bundleName)
    {
        if (assetBundles.ContainsKey(bundleName))
        {
            // Unload(true) also destroys the objects already loaded from the bundle.
            assetBundles[bundleName].Unload(true);
            assetBundles.Remove(bundleName);
        }

		UpdateDebugBundles();
    }

	public void UnloadBundles()
	{ 
        // The bundles are collected first, because removing entries from a dictionary while
        // enumerating it throws.
        var removeData = new List<AssetBundleData>();
        foreach (var item in assetBundles)
        {
            var url = item.Key;
            var assetBundleData = AssetBundlesMap.FindBundleByName(url);
            removeData.Add(assetBundleData);
        }

        foreach (var item in removeData)
        { 
            var assetBundle = assetBundles[item.Name];
            assetBundle.Unload(true);
            assetBundles.Remove(item.Name);
        }

		UpdateDebugBundles();
	}

    public string GetAssetBundleNameByUrl(string url, int version)
    {
        return AssetBundlesMap.CreateAssetBundleDataByUrl(url, version);
    }

    /// <summary>
    /// Takes the file name from the URL path, finds a configured bundle whose Path equals it, and
    /// accepts the match only if that bundle's name is listed in Configuration.localAssetBundles.
    /// Example: a URL ending in /bundles/lobby.unity3d maps to streamingAssetsPath +
    /// "/lobby.unity3d". The Uri constructor throws on a relative or malformed URL.
    /// </summary>
    public bool TryGetLocalUrl(string url, out string localUrl)
    {
        var uri = new Uri(url);
        var fileName = Path.GetFileName(uri.AbsolutePath);

        for (int i = 0; i < assetBundlesConfig.AssetBundles.Count; i++ )
        {
            var bundle = assetBundlesConfig.AssetBundles[i];
            if (bundle.Path == fileName)
            {
                for (int j = 0; j < Configuration.Instance.localAssetBundles.Length; j++)
                {
                    var bundleName = Configuration.Instance.localAssetBundles[j];
                    if (bundleName == bundle.Name)
                    {
                        localUrl = GetAssetBundleLocalPath(fileName);
                        return true;
                    }

                }
            }
        }

        localUrl = string.Empty;
        return false;

    }

    #region Private
    private void LocalizationManager_Localize(object sender, LocalizationManager.LocalizationArgs e)
    {
        SetLanguage(e.Language);
    }

    /// <summary>
    /// Reports progress each frame until the loader finishes or reports an error, then sends one
    /// final progress event. The bundle is removed from loadingBundles before AssetBundleLoaded is
    /// raised, so handlers can start other loads. Error is null on success. The using block
    /// disposes the loader, including one adopted from Preload.
    /// </summary>
    private IEnumerator Download(AssetBundleData assetBundleData)
    {
        Logger.Log("Start load asset bundle by url " + assetBundleData.GetUrl(), Common.ASSET_BUNDLES);
        var www = GetLoaderForDownloadBundle(assetBundleData);
        var bundleName = assetBundleData.Name;
        string error;
        using (www)
        {
            while (!www.IsDone && string.IsNullOrEmpty(www.Error))
            {
                Logger.LogFormat("Load bundle {0} progress {1}", Common.ASSET_BUNDLES, bundleName, www.Progress);

                OnAssetBundleLoadProgress(new LoadAssetBundleProgressEventArgs(www.Progress, bundleName));
                yield return null;
            }
			
			OnAssetBundleLoadProgress(new LoadAssetBundleProgressEventArgs(www.Progress, bundleName));
            loadingBundles.Remove(bundleName);
			
            error = www.Error;
	        if (string.IsNullOrEmpty (error)) {
				AssetBundle bundle = www.AssetBundle;
				assetBundles [bundleName] = bundle;
				UpdateDebugBundles ();
				Logger.Log("Loaded asset bundle: " + bundleName, Common.ASSET_BUNDLES);
			} else {
                SlibBridge.SendEvent("Failed to load asset bundle", 120);
			    Logger.Log("Error while loading asset bundle: " + bundleName, Common.ASSET_BUNDLES);
            }
        }
        OnAssetBundleLoaded(new LoadAssetBundleEventArgs() { AssetBundleName = bundleName, Error = error});
    }
    /// <summary>
    /// Waits in order for the cache and game logic, then for the game flow's games to be
    /// initialized, then for the offers manager.
    /// </summary>
    private IEnumerator WaitGameInitialization()
    {
        while (!Cache.IsReady || GameContext.GameLogic == null)
            yield return null;

        while (GameContext.GameFlow == null || !(GameContext.GameFlow.IsGamesInitialized))
            yield return null;

        while (!BaseGenericSingleton<Offers.OffersManager>.Instance.Initialized)
            yield return null;
    }
    /// <summary>
    /// Walks the preload list strictly in order, so an entry with a high level blocks every entry
    /// after it until the player reaches that level. Preloading only fills the cache: nothing is
    /// added to assetBundles. When a preload fails, the coroutine waits 60 seconds, then --index
    /// and the ++index below cancel out, so the same bundle is retried.
    /// </summary>
    private IEnumerator Preload()
    {
        yield return StartCoroutine(WaitGameInitialization());

        IList<AssetBundlesToPreload> preloadBundles = GetPreloadList();
        Diamonds diamonds = GameContext.GameLogic.Diamonds;

        int index = 0;
        while (index < preloadBundles.Count)
        {
            var assetBundleToPreload = preloadBundles[index];

            // Ждём подходящий момент : 
            while (diamonds.CurrentLevel < assetBundleToPreload.level)
            {
                yield return null;
            }

            // These gates are checked once before each bundle starts, not while its download is
            // running.
            while (loadingBundles.Count > 0 || (Application.internetReachability == NetworkReachability.NotReachable) || !CanPreload)
                yield return null;

            if (IsNeedToPreloadAssetBundle(assetBundleToPreload.assetBundleName))
            {
                Logger.Log("Start preload asset bundle " + assetBundleToPreload.assetBundleName,
                    Common.ASSET_BUNDLES);
                preloadBundleInformation = new PreloadBundleInformation { assetBundleName = assetBundleToPreload.assetBundleName };
                var assetBundle = assetBundlesMap.FindBundleByName(assetBundleToPreload.assetBundleName);

                var www = CreateLoader(assetBundle.GetUrl(), assetBundle.Version);
                preloadBundleInformation.www = www;
                while (!www.IsDone)
                {
                    yield return null;
                }

                var error = www.Error;

                // If a Download adopted this loader, that Download disposes it. Disposing it here
                // would break that download.
                if (!preloadBundleInformation.needToLoad)
                {
                    www.Dispose();
                }
                preloadBundleInformation = null;

                if (!string.IsNullOrEmpty(error))
                {
                    Logger.Log(string.Format("Preload finish {0} with error {1}!!!", assetBundleToPreload.assetBundleName,error), Common.ASSET_BUNDLES);
                    yield return new WaitForSeconds(60);
                    --index;
                }
            }

            ++index;
        }
    }

    /// <summary>
    /// Debug mode first redirects the URL to the streaming assets path. A bundle listed as local
    /// then loads from disk; every other bundle goes through the cache loader for its URL and
    /// version.
    /// </summary>
    private Loader CreateLoader(string url, int version)
    {
        if (Configuration.Instance.debug)
        {
            //debug
            url = GetAssetBundleLocalPath(url);
        }
        string localUrl;
        return TryGetLocalUrl(url, out localUrl) ? new Loader(localUrl) : Cache.GetLoader(url, version);

    }
    private AssetBundle GetAssetBundleByPath(string assetName, out string relativeAssetPath)
    {
		var assetBundle = AssetBundlesMap.FindBundleByPath (assetName, out relativeAssetPath);
		if (assetBundle != null) {
			Logger.Log("Asset loading: " + assetName + " from " + assetBundle.Name, Common.ASSET_BUNDLES);
		    Logger.LogFormat("relativeAssetPath {0}", Common.ASSET_BUNDLES, relativeAssetPath);
			if (assetBundles != null && assetBundles.ContainsKey (assetBundle.Name)) {
				var bundle = assetBundles [assetBundle.Name];
				return bundle;
			}
		}

        return null;
    }

    private string GetAssetBundleLocalPath(string url)
    {
        var folderPath = Application.streamingAssetsPath;
        var updatePath = folderPath + "/" + Path.GetFileName(url);
        return updatePath;
    }

    void AddLobbiesToPreload(GameFlow gameflow, List<AssetBundlesToPreload> toPreload)
    {
        foreach (Lobby lobby in gameflow.Lobbies)
        {
            if (!string.IsNullOrEmpty(lobby.Scene.AssetBundleContainer))
            {
                var assetBundleToPreload = new AssetBundlesToPreload {assetBundleName = lobby.Scene.AssetBundleContainer, level = 1};
                toPreload.Add(assetBundleToPreload);
            }
        }
    }

    void AddMinigamesToPreload(GameFlow gameflow, List<AssetBundlesToPreload> toPreload)
    {
        foreach (Minigame minigame in gameflow.Minigames)
        {
            if (!string.IsNullOrEmpty(minigame.Scene.AssetBundleContainer))
            {
                var assetBundleToPreload = new AssetBundlesToPreload { assetBundleName = minigame.Scene.AssetBundleContainer, level = 1 };
                toPreload.Add(assetBundleToPreload);
            }
        }
    }

    void AddOffersToPreload(Offers.OffersManager manager, List<AssetBundlesToPreload> toPreload)
    {
        var list = manager.AssetBundles;
        foreach (var asset in list)
        {
            toPreload.Add(new AssetBundlesToPreload { assetBundleName = asset, level = 1 });
        }
    }

    void AddGamesToPreload(GameFlow gameflow, List<AssetBundlesToPreload> toPreload)
    {
        foreach (Game game in gameflow.Games)
        {
            if (game.Scene != null && !string.IsNullOrEmpty(game.Scene.AssetBundleContainer))
            {
                // Game bundles become due three levels early: a game at level 10 is preloaded once
                // the player reaches level 7.
                toPreload.Add(new AssetBundlesToPreload { assetBundleName = game.Scene.AssetBundleContainer, level = game.Level - 3 });
            }

            if (game.Splash != null && !string.IsNullOrEmpty(game.Splash.AssetBundle))
            {
                toPreload.Add(new AssetBundlesToPreload { assetBundleName = game.Splash.AssetBundle, level = game.Level - 3 });
            }
        }
    }

	/// <summary>
	/// The list order, which is also the preload order, is offers, then lobbies, then minigames,
	/// then games.
	/// </summary>
	IList<AssetBundlesToPreload> GetPreloadList()
	{
		var preloadList = new List<AssetBundlesToPreload>();

		GameFlow gameflow = GameContext.GameFlow;

        AddOffersToPreload(BaseGenericSingleton<Offers.OffersManager>.Instance, preloadList);

		AddLobbiesToPreload(gameflow, preloadList);
		AddMinigamesToPreload(gameflow, preloadList);
		AddGamesToPreload(gameflow, preloadList);		

		return preloadList;
	}

    Loader GetLoaderForDownloadBundle(AssetBundleData assetBundleData)
    {
        Loader www;
        // The preload loader is reused only when its bundle name matches. Marking needToLoad hands
        // ownership of the loader to Download.
        if (preloadBundleInformation != null && preloadBundleInformation.assetBundleName.Equals(assetBundleData.Name))
        {
            www = preloadBundleInformation.www;
            preloadBundleInformation.needToLoad = true;
        }
        else
            www = CreateLoader(assetBundleData.GetUrl(), assetBundleData.Version);

        return www;
    }

    bool IsAssetBundleLoaded(string assetBundleName)
    {
        return assetBundles.ContainsKey(assetBundleName);
    }

    void OnAssetBundleLoaded(LoadAssetBundleEventArgs e)
    {
        // The handler is copied to a local before the null check, so it cannot become null between
        // the check and the call.
        EventHandler<LoadAssetBundleEventArgs> handler = AssetBundleLoaded;
        if (handler != null)
            handler(this, e);
    }

    void OnAssetBundleLoadProgress(LoadAssetBundleProgressEventArgs e)
    {
        EventHandler<LoadAssetBundleProgressEventArgs> handler = AssetBundleLoadProgress;
        if (handler != null)
            handler(this, e);
    }

    void SetLanguage(Language language)
    {
        if (AssetBundlesMap != null)
        {
            AssetBundlesMap.SetLanguage(language);
        }
    }

	void UpdateDebugBundles()
	{
		loadedBundles = assetBundles.Keys.ToArray ();
	}
    #endregion
}

/// <summary>
/// Inherits the Error property, which stays null on progress events.
/// </summary>
public class LoadAssetBundleProgressEventArgs : LoadAssetBundleEventArgs
{
    public LoadAssetBundleProgressEventArgs(float progress, string bundleName)
    {
        Progress = progress;
        AssetBundleName = bundleName;
    }

    public float Progress { get; private set; }
}

public class LoadAssetBundleEventArgs : EventArgs
{
    public string AssetBundleName { get; set; }

    public string Error { get; set; }
}
