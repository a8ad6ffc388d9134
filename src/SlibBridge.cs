/*
 * Wraps a native Android class so game code can read configuration, send analytics events, cache
 * assets and run a "sync" flow that preloads game info with its textures. Every native call goes
 * through CallStatic, CallStaticBool or CallStaticString. In the editor these skip the native
 * call, and the bool and string versions return true and an empty string. Elsewhere they turn
 * exceptions into an error event and a log line. The sync flow runs from Start through
 * InitializeAndStartPreload, PreloadSync and the LoadSyncInfo coroutine to
 * DeserealizeAndLoadTexture, and level loads and resuming from pause can call PreloadSync again.
 * The preloadStarted and needToPreloadAfterUnpause flags are shared by these paths so preloads are
 * not started twice and an unfinished one is retried on resume.
 */
using System;
using System.Collections;
using Offers;
using Symphony.Unity.Common.Networking;
using UnityEngine;

/// <summary>
/// Acts as the IOffersConfigurationProvider through GetOffersConfiguration. The sync and bet-ad
/// state lives on the single instance, while the native helpers are static and usable without it.
/// </summary>
public class SlibBridge : BaseGenericSingleton<SlibBridge>, IOffersConfigurationProvider
{
	/// <summary>
	/// Raised by OnAssetLoaded once the native side reports on an asset requested through
	/// CacheAsset. Subscribers get HasError set when the native report was not a success.
	/// </summary>
	public event Action<CacheAssetData> AssetCached;

	/// <summary>
	/// OnAssetLoaded deserializes the native JSON report into this type and copies its fields into
	/// a CacheAssetData.
	/// </summary>
	public class CacheAssetNativeData
	{
		public string asset_name;

		public string asset_reason;

		public bool asset_success;

		public string asset_url;
	}

	/// <summary>
	/// The three default fields are fallbacks. GetDefaultSyncInfo uses them when the native sync
	/// info is empty or cannot be parsed, and the name is also used when the parsed name is empty.
	/// </summary>
	public string defaultGameName;

	public Texture2D defaultTexture;

	public Texture2D defaultSplash;

	/// <summary>
	/// Null from ClearCurrentSync until DeserealizeAndLoadTexture assigns a new value. Always read
	/// through CurrentSyncInfo so that LastSyncInfo stays updated.
	/// </summary>
	private SyncGameInfo currentSyncInfo;

	/// <summary>
	/// Set by PreloadSync, and by LaunchSync when it is asked to. Cleared when LoadSyncInfo sees
	/// the native side ready, or when OnApplicationPause handles a resume.
	/// </summary>
	private bool needToPreloadAfterUnpause;

	/// <summary>
	/// Stops InitializeAndStartPreload and ScenesManager_LevelLoaded from starting a second
	/// preload. LaunchSync resets it so the next level load preloads again.
	/// </summary>
	private bool preloadStarted;

	/// <summary>
	/// Handle to the running LoadSyncInfo coroutine, kept so PreloadSync can stop it before
	/// starting a new one.
	/// </summary>
	private Coroutine syncLoader;

	/// <summary>
	/// Together with nextLevelProgressBetAd, this is the threshold that IsNeedToShowBetAd compares
	/// against: a level, plus a fraction of progress within that level. Both values are persisted
	/// under the keys used in ReadBetAdParams and RegenerateBetAd.
	/// </summary>
	private int nextLevelBetAd;

	private float nextLevelProgressBetAd;

	/// <summary>
	/// Created lazily by the AndroidJavaClass property and then reused by every native call.
	/// </summary>
	private static AndroidJavaClass androidJavaClass;

	private SyncGameInfo CurrentSyncInfo
	{
		get
		{
			return currentSyncInfo;
		}
		set
		{
			currentSyncInfo = value;
			// Only non-null values are copied, so LastSyncInfo still holds the previous info after
			// ClearCurrentSync sets the current one to null.
			if (value != null)
			{
				LastSyncInfo = value;
			}
		}
	}

	public SyncGameInfo LastSyncInfo { get; private set; }

	/// <summary>
	/// Set once in Start from IsNotificationSync. In the editor it is true, because CallStaticBool
	/// returns true there.
	/// </summary>
	public bool IsNeedToShowAdAfterStart { get; private set; }

	protected void OnApplicationPause(bool pauseStatus)
	{
		// Runs only on resume (pauseStatus false). The flag is cleared first, so one resume
		// triggers at most one retry.
		if (!pauseStatus && needToPreloadAfterUnpause)
		{
			needToPreloadAfterUnpause = false;
			// If the native side already reports ready, the running LoadSyncInfo coroutine will
			// pick it up, so no new preload is started.
			if (!IsSyncReady())
			{
				PreloadSync();
			}
		}
	}

	protected void Start()
	{
		// Subscribes before the preload coroutine starts, so a level load during the polling delay
		// can start the preload first. ReadBetAdParams runs here so the thresholds are loaded
		// before IsNeedToShowBetAd is used.
		BaseGenericSingleton<ScenesManager>.Instance.LevelLoaded += ScenesManager_LevelLoaded;
		ReadBetAdParams();
		IsNeedToShowAdAfterStart = IsNotificationSync();
		StartCoroutine(InitializeAndStartPreload());
	}

	public static string GetAdditionalConfig()
	{
		return CallStaticString("GetAdditionalConfig");
	}

	public string GetLocale()
	{
		return CallStaticString("GetLocale");
	}

	public static void SendOfferEvent(string category, string gavent, string action, int converted)
	{
		// The int converted is widened to long before it is passed to the native method.
		CallStatic("SendOfferEvent", true, category, gavent, action, (long)converted);
	}

	public string GetScenariosConfig()
	{
		// Returns a fixed literal keyed by entry-point names, and does not call the native side.
		// GetOffersConfiguration uses it as ScenariosConfig.
		return "{entryPoints:{Applauch : {\"scenarios\":{\"app_launch_mnt\":[[\"monetization\"]]},\"offersCategories\":{\"monetization\":{\"override\":[[\"first_day_offer\"]],\"fdo_vs_50\":[[\"first_day_offer\"],[\"first_day_offer\"]],\"default\":[[\"first_day_offer\"]]},\"ad\":{\"default\":[[\"default_ad_offer\"]]},\"social\":{\"default\":[[]]}}},Unpause : {\"scenarios\":{\"unpause_ad_vs_mnt\":[[\"monetization\"],[\"ad\"]]},\"offersCategories\":{\"monetization\":{\"even_more_exp\":[[\"even_more_coins\"],[\"extra_coins_prince\"],[\"extra_coins_wizard\"],[\"extra_coins_zeus\"]],\"lto_vs_even_more\":[[\"buy_coins\",\"extra_coins_lakshmi\",\"buy_coins_christmas\",\"extra_coins_wizard\"],[\"buy_coins\",\"extra_coins_zeus\",\"buy_coins_christmas\",\"extra_coins_maya\",\"extra_coins_rome\"]],\"default\":[[\"first_day_offer\",\"extra_coins_asgard\"],[\"extra_coins_maya\",\"buy_coins\"]]},\"ad\":{\"default\":[[\"default_ad_offer\"]]},\"social\":{\"default\":[[]]}}},UltraWin : {\"scenarios\":{\"ultra_win_default\":[[\"monetization\"]]},\"offersCategories\":{\"monetization\":{\"even_more_vs_prince\":[[\"even_more_coins\"],[\"extra_coins_prince\"]],\"default\":[[\"extra_coins_asgard\"]]},\"ad\":{\"default\":[[]]},\"social\":{\"default\":[[]]}}},ReturnToLobby : {\"scenarios\":{\"return_to_lobby_ad_vs_m\":[[\"ad\"]]},\"offersCategories\":{\"monetization\":{\"fdo_vs_50\":[[\"first_day_offer\",\"even_more_coins\"],[\"extra_coins_prince\",\"even_more_coins\",\"buy_coins\"]],\"different_graphics_experiment\":[[\"extra_coins_wizard\"],[\"extra_coins_zeus\"],[\"extra_coins_prince\"],[\"extra_coins_lakshmi\"],[\"extra_coins_maya\"],[\"extra_coins_rome\"],[\"extra_coins_asgard\"]],\"default\":[[\"extra_coins_maya\"]]},\"ad\":{\"default\":[[\"default_ad_offer_jlkjl\"]]},\"social\":{\"default\":[[]]}}},OutOfCoinsSpin : {\"scenarios\":{\"out_of_coins_default_scenario\":[[\"monetization\"]]},\"offersCategories\":{\"monetization\":{\"fdo_vs_50\":[[\"extra_coins_prince\",\"buy_coins\"],[\"buy_coins\",\"extra_coins_prince\"],[\"extra_coins_prince\",\"buy_coins_christmas\"],[\"buy_coins_christmas\",\"extra_coins_prince\"]],\"default\":[[\"extra_coins_maya\"]]},\"ad\":{\"default\":[[]]},\"social\":{\"default\":[[]]}}},LevelUnlocked : {\"scenarios\":{\"level_unlocked_experiment_scenario\":[[\"monetization\"],[\"ad\"]]},\"offersCategories\":{\"monetization\":{\"fdo_vs_50\":[[\"extra_coins_wizard\"],[\"extra_coins_prince\"],[\"extra_coins_lakshmi\"]],\"default\":[[\"extra_coins_maya\"]]},\"ad\":{\"default\":[[\"default_ad_offer\"]]},\"social\":{\"default\":[[]]}}} ,MegaWin : {\"scenarios\":{\"mega_win_default_scenario\":[[\"monetization\"]]},\"offersCategories\":{\"monetization\":{\"even_more_vs_asgard\":[[\"even_more_coins\"],[\"extra_coins_asgard\"]],\"default\":[[\"extra_coins_maya\"]]},\"ad\":{\"default\":[[]]},\"social\":{\"default\":[[]]}}},BuyCoins : {\"scenarios\":{\"scenarios_test_no_1\":[[\"monetization\",\"ad\"]]},\"offersCategories\":{\"monetization\":{\"lto_vs_50\":[[\"first_day_offer\",\"extra_coins_zeus\",\"buy_coins_christmas\",\"extra_coins_maya\",\"extra_coins_rome\"]],\"default\":[[\"first_day_offer\",\"extra_coins_asgard\"]]},\"ad\":{\"default\":[[\"default_ad_offer\"]]},\"social\":{\"default\":[[]]}}},GiftCoins : {\"scenarios\":{\"scenarios_test_no_1\":[[\"ad\"]]},\"offersCategories\":{\"monetization\":{\"lto_vs_50\":[[\"buy_coins\",\"extra_coins_zeus\",\"buy_coins_christmas\",\"extra_coins_maya\",\"extra_coins_rome\"]],\"default\":[[\"first_day_offer\",\"extra_coins_asgard\"],[\"extra_coins_maya\",\"buy_coins\"]]},\"ad\":{\"default\":[[\"ad_rewardedvideo_multiplier\"]]},\"social\":{\"default\":[[]]}}},DoublerLost : {\"scenarios\":{\"scenarios_test_no_1\":[[\"ad\"]]},\"offersCategories\":{\"monetization\":{\"lto_vs_50\":[[\"buy_coins\",\"extra_coins_zeus\",\"buy_coins_christmas\",\"extra_coins_maya\",\"extra_coins_rome\"]],\"default\":[[\"first_day_offer\",\"extra_coins_asgard\"],[\"extra_coins_maya\",\"buy_coins\"]]},\"ad\":{\"default\":[[\"ad_rewardedvideo_return\"]]},\"social\":{\"default\":[[]]}}},QuitApplication : {\"scenarios\":{\"scenarios_test_no_1\":[[\"ad\"]]},\"offersCategories\":{\"monetization\":{\"lto_vs_50\":[[\"buy_coins\",\"extra_coins_zeus\",\"buy_coins_christmas\",\"extra_coins_maya\",\"extra_coins_rome\"]],\"default\":[[\"first_day_offer\",\"extra_coins_asgard\"],[\"extra_coins_maya\",\"buy_coins\"]]},\"ad\":{\"default\":[[\"ad_rewardedvideo_reward\"]]},\"social\":{\"default\":[[]]}}},AlmostOutOfCoins : {\"scenarios\":{\"scenarios_test_no_1\":[[\"monetization\"]]},\"offersCategories\":{\"monetization\":{\"default\":[[\"extra_coins_wizard\"]]},\"ad\":{\"default\":[[]]},\"social\":{\"default\":[[]]}}},SuccessfulPurchase : {\"scenarios\":{\"on_purchase_default\":[[\"monetization\"]]},\"offersCategories\":{\"monetization\":{\"default\":[[\"double_your_purchase\"]]},\"ad\":{\"default\":[[]]},\"social\":{\"default\":[[]]}}},}   }";
	}

	public string GetOfferData(string offer_id)
	{
		return CallStaticString("GetOD_OITM", offer_id);
	}

	public string GetOD_LC(string location)
	{
		return CallStaticString("GetOD_LC", location);
	}

	public string GetPriceLocalizations()
	{
		string text = "{  localizations : {           'ru-ru' : -1 ,           'en-au' : 1 ,           'en-us' : 1                }}";
		// The returned value is whatever the native GetOD_PLC returns, which is an empty string in
		// the editor or when the call throws.
		text = CallStaticString("GetOD_PLC");
		return text;
	}

	public string GetPriceFlows()
	{
		string text = "{  flows : {           high_entry : {                           firstOffer : 'tier_4',                           expiration : 3 ,                           downStep : 2 ,                           specialFactor : 1.5 ,                           upStep  : 3                        },            low_entry : {                           firstOffer : 'tier_8',                           expiration : 2 ,                           downStep : 2 ,                           specialFactor : 1.1 ,                           upStep  : 2                        }            }}";
		// As in GetPriceLocalizations, the result comes from the native call, here GetOD_PFC.
		text = CallStaticString("GetOD_PFC");
		return text;
	}

	public string GetOffersConfig()
	{
		// Built locally. Each offer's ui_data is spliced in from a DebugOffersProvider method, so
		// the result is only well-formed JSON if every one of those returns a JSON value.
		return "{\"items\" : { \"default_ad_offer\" : {\"category\" : \"special\"  , \"conditions\": [{\"query\":\"select 1 as result\",\"op\": \"=\",\"value\": 1},{\"query\":\"select launch_day as result from Sessions order by id desc limit 1\",\"op\":\"=\",\"value\":1}] , \"ui_data\":" + DebugOffersProvider.GetAdOffer() + ",\"locale\" : \"*\" , \"country\"  : \"*\"  } ,\"ad_rewardedvideo_return\" : {\"category\" : \"special\", \"ad_data\":{\"adProviders\": [\"AppLovin\",\"Chartboost\"],\"adType\": \"RewardedVideo\"}, \"ui_data\":" + DebugOffersProvider.GetAdVideoReturn() + ",\"conditions\": [{\"query\":\"select 1 as result\",\"op\": \"=\",\"value\": 1}] ,\"locale\" : \"*\" , \"country\"  : \"*\"  } ,\"ad_rewardedvideo_multiplier\" : {\"category\" : \"special\", \"ad_data\":{\"adProviders\": [\"AppLovin\"],\"adType\": \"RewardedVideo\"}, \"ui_data\":" + DebugOffersProvider.GetAdVideoWithMultiplier() + ",\"conditions\": [{\"query\":\"select 1 as result\",\"op\": \"=\",\"value\": 1}] ,\"locale\" : \"*\" , \"country\"  : \"*\"  } ,\"ad_rewardedvideo_reward\" : {\"category\" : \"special\", \"ad_data\":{\"adProviders\": [\"AppLovin\"],\"adType\": \"RewardedVideo\"}, \"ui_data\":" + DebugOffersProvider.GetAdVideoWithReward() + ",\"conditions\": [{\"query\":\"select 1 as result\",\"op\": \"=\",\"value\": 1}] ,\"locale\" : \"*\" , \"country\"  : \"*\"  } ,\"ad_interstitial\" : {\"category\" : \"special\", \"ad_data\":{\"adProviders\": [\"AppLovin\"],\"adType\": \"Interstitial\"}, \"ui_data\":" + DebugOffersProvider.GetAdInterstitial() + ",\"conditions\": [{\"query\":\"select 1 as result\",\"op\": \"=\",\"value\": 1}] ,\"locale\" : \"*\" , \"country\"  : \"*\"  } ,\"buy_coins\" : {\"category\" : \"regular\",  \"products\" : [ { \"id\" : \"tier_3\"  ,  \"virt_bonus\"  : \"10\" } , { \"id\" :\"tier_6\"  ,  \"virt_bonus\"  : \"20\" } , { \"id\" :\"tier_9\"  ,  \"virt_bonus\"  : \"30\" } ,{ \"id\" :\"tier_12\"  ,  \"virt_bonus\"  : \"40\" } ,{ \"id\" :\"tier_16\"  ,  \"virt_bonus\"  : \"50\" } ,{ \"id\" :\"tier_20\"  ,  \"virt_bonus\"  : \"100\" } ] ,\"conditions\": [{\"query\":\"select 1 as result\",\"op\": \"=\",\"value\": 1}] , \"ui_data\":" + DebugOffersProvider.GetBuyCoinsOffer() + ",\"locale\" : \"*\"} , \"first_day_offer\" : {\"category\" : \"special\"  , \"time\" : \"10\" , \"ui_data\":" + DebugOffersProvider.GetFirstDayOffer() + ",  \"curr_step_virtual_override\"  : \"4\",\"conditions\": [{\"query\":\"select 1 as result\",\"op\": \"=\",\"value\": 1}] ,  \"locale\" : \"*\" , \"country\"  : \"*\"  } , \"extra_coins_prince\" : {\"category\" : \"special\"  , \"ui_data\":" + DebugOffersProvider.GetExtraOfferPrince() + ", \"curr_step_virtual_override\"  : \"2\"  , \"conditions\": [{\"query\":\"select count (*) as result from Purchases\",\"op\": \"=\",\"value\": 0},{\"query\":\"select launch_day as result from Sessions order by id desc limit 1\",\"op\":\"=\",\"value\":1}] , \"locale\" : \"*\" , \"tier_20\"  : \"*\"  } ,\"extra_coins_lakshmi\" : {\"category\" : \"special\" , \"ui_data\":" + DebugOffersProvider.GetExtraOfferLakshmi() + ", \"curr_step_virtual_override\"  : \"2\"  , \"conditions\": [{\"query\":\"select count (*) as result from Purchases\",\"op\": \"=\",\"value\": 0},{\"query\":\"select launch_day as result from Sessions order by id desc limit 1\",\"op\":\"=\",\"value\":1}] , \"locale\" : \"*\" , \"country\"  : \"*\"  } ,\"extra_coins_wizard\" : {\"category\" : \"special\"  , \"time\" : \"500\", \"ui_data\":" + DebugOffersProvider.GetExtraOfferWizard() + ", \"curr_step_virtual_override\"  : \"2\"  ,\"conditions\": [{\"query\":\"select 1 as result\",\"op\": \"=\",\"value\":1}] , \"locale\" : \"*\" , \"country\"  : \"*\"  } ,\"extra_coins_zeus\" : {\"category\" : \"special\" , \"ui_data\":" + DebugOffersProvider.GetExtraOfferZeus() + ", \"curr_step_virtual_override\"  : \"2\"  , \"conditions\": [{\"query\":\"select count (*) as result from Purchases\",\"op\": \"=\",\"value\": 0},{\"query\":\"select launch_day as result from Sessions order by id desc limit 1\",\"op\":\"=\",\"value\":1}] , \"locale\" : \"*\" , \"country\"  : \"*\"  } ,\"extra_coins_maya\" : {\"category\" : \"special\", \"ui_data\":" + DebugOffersProvider.GetExtraOfferMaya() + ", \"curr_step_virtual_override\"  : \"2\"  , \"conditions\": [{\"query\":\"select count (*) as result from Purchases\",\"op\": \"=\",\"value\": 0},{\"query\":\"select launch_day as result from Sessions order by id desc limit 1\",\"op\":\"=\",\"value\":1}] , \"locale\" : \"*\" , \"country\"  : \"*\"  } ,\"extra_coins_rome\" : {\"category\" : \"special\" , \"ui_data\":" + DebugOffersProvider.GetExtraOfferRome() + ", \"curr_step_virtual_override\"  : \"2\"  , \"conditions\": [{\"query\":\"select count (*) as result from Purchases\",\"op\": \"=\",\"value\": 0},{\"query\":\"select launch_day as result from Sessions order by id desc limit 1\",\"op\":\"=\",\"value\":1}] , \"locale\" : \"*\" , \"country\"  : \"*\"  } ,\"extra_coins_asgard\" : {\"category\" : \"special\" , \"ui_data\":" + DebugOffersProvider.GetExtraOfferAsgard() + ", \"curr_step_virtual_override\"  : \"2\"  , \"conditions\": [{\"query\":\"select count (*) as result from Purchases\",\"op\": \"=\",\"value\": 0},{\"query\":\"select launch_day as result from Sessions order by id desc limit 1\",\"op\":\"=\",\"value\":1}] , \"locale\" : \"*\" , \"country\"  : \"*\"  } ,\"double_your_purchase\" : {\"category\" : \"special\" , \"time\" : \"500\" , \"ui_data\":" + DebugOffersProvider.GetDoubleYourPurchaseOffer() + ", \"prev_step_override\" : \"0.5\" , \"prev_step_virtual_override\" :\"2\" , \"conditions\": [{\"query\":\"select count (*) as result from Purchases\",\"op\": \"=\",\"value\": 0},{\"query\":\"select launch_day as result from Sessions order by id desc limit 1\",\"op\":\"=\",\"value\":1}] , \"locale\" : \"*\" , \"country\"  : \"*\"  }, \"even_more_coins\" : {\"category\" : \"special\" , \"time\" : \"500\" , \"ui_data\":" + DebugOffersProvider.GetEvenMoreCoins() + ", \"curr_step_virtual_override\"  : \"2\"  , \"conditions\": [{\"query\":\"select count (*) as result from Purchases\",\"op\": \"=\",\"value\": 0},{\"query\":\"select launch_day as result from Sessions order by id desc limit 1\",\"op\":\"=\",\"value\":1}] , \"locale\" : \"*\" , \"country\"  : \"*\"  } ,\"buy_coins_christmas\" : {\"category\" : \"special\", \"curr_step_virtual_override\"  : \"1.5\" , \"ui_data\":" + DebugOffersProvider.GetBuyCoinsOffer() + " , \"products\" : [ { \"id\" : \"tier_3\"  ,  \"virt_bonus\"  : \"10\" } , { \"id\" :\"tier_6\"  ,  \"virt_bonus\"  : \"20\" } , { \"id\" :\"tier_9\"  ,  \"virt_bonus\"  : \"30\" } ,{ \"id\" :\"tier_12\"  ,  \"virt_bonus\"  : \"40\" } ,{ \"id\" :\"tier_16\"  ,  \"virt_bonus\"  : \"50\" } ,{ \"id\" :\"tier_20\"  ,  \"virt_bonus\"  : \"100\" }  ] , \"conditions\": [{\"query\":\"select count (*) as result from Purchases\",\"op\": \"=\",\"value\": 0},{\"query\":\"select launch_day as result from Sessions order by id desc limit 1\",\"op\":\"=\",\"value\":1}] , \"locale\" : \"*\"}  }}";
	}

	public string GetTiersConfig()
	{
		string text = "{ items : { tier_1 :  10 ,tier_2 :  20 ,tier_3 :  30 ,tier_4 :  40 ,tier_5 :  50 ,tier_6 :  60 ,tier_7 :  70 ,tier_8 :  80 ,tier_9 :  85 ,tier_10 : 90 ,tier_11 : 100, tier_12 : 110, tier_13 : 120, tier_14 : 130, tier_15 : 140, tier_16 : 150, tier_17 : 160, tier_18 : 170, tier_19 : 180, tier_20 : 190, tier_21 : 200, tier_22 : 210, tier_23 : 220, tier_24 : 230, tier_25 : 240, tier_26 : 250  } }";
		// The result comes from the native GetOD_TC call.
		text = CallStaticString("GetOD_TC");
		return text;
	}

	public string GetOffersPool()
	{
		return CallStaticString("GetOD_OPLC");
	}

	public bool IsSlotMode()
	{
		// Native methods report booleans as an int, and CallStaticBool maps values above zero to
		// true. In the editor this returns true.
		return CallStaticBool("Is_SlotMode");
	}

	public string GetGhcnf()
	{
		return CallStaticString("GetGHCNF");
	}

	public void PushGhcnf(string data)
	{
		CallStatic("PushGHCNF", true, data);
	}

	public static bool IsHybridConfigurationReady()
	{
		return CallStaticBool("IsHCNF_Ready");
	}

	public void LaunchPckg(string pckg)
	{
		// The analytics event is sent before the native launch, with the package name put into the
		// event name.
		SendEventFormat("hybrid_app_cold_start_{0}", pckg);
		CallStatic("LaunchPckg", true, pckg);
	}

	public string GetAssetLocalUrl(string assetName)
	{
		return CallStaticString("GetAsset_URL", assetName);
	}

	public void CacheAsset(string assetName, string assetUrl)
	{
		Logger.LogFormat("CacheAsset asset name: {0}, url: {1}", "HYBRID", assetName, assetUrl);
		CallStatic("CacheAsset", true, assetName, assetUrl);
	}

	public void OnAssetLoaded(string item)
	{
		IDataSerializer dataSerializer = new JSONSerializer();
		CacheAssetNativeData cacheAssetNativeData = dataSerializer.Deserialize<CacheAssetNativeData>(item);
		// HasError is the inverse of asset_success. Error carries asset_reason whether or not the
		// caching succeeded.
		CacheAssetData data = new CacheAssetData
		{
			AssetName = cacheAssetNativeData.asset_name,
			LocalUrl = cacheAssetNativeData.asset_url,
			Error = cacheAssetNativeData.asset_reason,
			HasError = !cacheAssetNativeData.asset_success
		};
		Logger.LogFormat("OnAssetLoaded asset: {0}", "HYBRID", item);
		// Subscribers are notified only after the raw JSON has been logged.
		OnAssetCached(data);
	}

	public string GetHybridUnorderedSecretPortals(string packageName)
	{
		string text = CallStaticString("GetUnorderedSync", packageName);
		Logger.LogFormat("UnorderedSecretPortal prev_package:{0} result: {1}", "HYBRID", packageName, text);
		return text;
	}

	public string GetHybridSecretPortal(string packageName)
	{
		string text = CallStaticString("GetSyncSlot", packageName);
		Logger.LogFormat("tHybridSecretPortal prev_package:{0} result: {1}", "HYBRID", packageName, text);
		return text;
	}

	public bool IsSyncSlotAvailable()
	{
		bool available = CallStaticBool("IsSyncSlotAvailable");
		Logger.LogFormat("IsSyncSlotAvailable result: {0}", "HYBRID", available);
		return available;
	}

	public string GetHybridConfiguration()
	{
		string text = CallStaticString("GetHCNF");
		int chunkLength = 100;
		// Logs the configuration in 100-character pieces. For example, a 250-character string
		// gives 250/100 = 2 iterations, which log characters 0–99 and 100–199.
		for (int i = 0; i < text.Length / chunkLength; i++)
		{
			int chunkStart = chunkLength * i;
			if (text.Length > chunkStart)
			{
				Logger.LogFormat("HybridConfiguration: {0}", "HYBRID", text.Substring(chunkStart, chunkLength));
			}
		}
		return text;
	}

	public bool IsNeedToShowBetAd()
	{
		Diamonds diamonds = GameContext.GameLogic.Diamonds;
		// For example, with a threshold of level 3 at progress 0.4, this returns true at level 4,
		// true at level 3 with progress 0.5, and false at level 2.
		if (nextLevelBetAd < diamonds.CurrentLevel)
		{
			return true;
		}
		if (nextLevelBetAd == diamonds.CurrentLevel && nextLevelProgressBetAd <= diamonds.LevelProgress)
		{
			return true;
		}
		return false;
	}

	public void RegenerateBetAd()
	{
		Diamonds diamonds = GameContext.GameLogic.Diamonds;
		// Moves the threshold to the next level, at a random progress between 0.1 and 0.9. The
		// values are persisted at once so they survive a restart.
		nextLevelBetAd = diamonds.CurrentLevel + 1;
		nextLevelProgressBetAd = UnityEngine.Random.Range(0.1f, 0.9f);
		PersistenceManager.SetInt("NextLevelBetAd", nextLevelBetAd);
		PersistenceManager.SetFloat("NextLevelProgressBetAd", nextLevelProgressBetAd);
		Logger.LogFormat("ReadBetAdParams NextLevelBetAd - {0}  ; NextLevelProgressBetAd - {1} ", "ADVERTIZER", nextLevelBetAd, nextLevelProgressBetAd);
	}

	public static void LevelTwoAcheved()
	{
		CallStatic("LevelTwoAcheved", true);
	}

	public static string GetPackageName()
	{
		return CallStaticString("GetPackageName");
	}

	public static void SendAfEvent(string eventName, string sumPaid = "")
	{
		// The same event name also goes through SendEvent, so it is recorded as both an AF event
		// and a generic event. sumPaid defaults to an empty string.
		CallStatic("SendAF_Event", true, eventName, sumPaid);
		SendEvent(eventName);
	}

	public static bool IsNotificationSync()
	{
		return CallStaticBool("IsNotificationSync");
	}

	public static void Initialize()
	{
	}

	public static bool IsTvMode()
	{
		return false;
	}

	public static bool IsSyncReady()
	{
		return CallStaticBool("IsSyncReady");
	}

	public static void LaunchRater()
	{
		CallStatic("LaunchRater", true);
	}

	public void LaunchSync(bool startPreload)
	{
		Logger.Log("LaunchSync", "ADVERTIZER");
		// The native launch comes first. After it, the flags are reset and the current info is
		// disposed, so the next level load or resume starts a fresh preload.
		CallStatic("LaunchSync", true);
		preloadStarted = false;
		ClearCurrentSync();
		// With startPreload false, resuming from pause does not retry the preload. A later level
		// load can still start one, because preloadStarted was reset above.
		needToPreloadAfterUnpause = startPreload;
	}

	public static void SendEvent(string eventName, long optInfo = 0L)
	{
		// sendError is false so that a failing SendEvent does not call SendEvent again from inside
		// CallStatic's error handling.
		CallStatic("SendEvent", false, eventName, optInfo);
	}

	public static void SendEventFormat(string message, params object[] arguments)
	{
		SendEvent(string.Format(message, arguments));
	}

	public static bool IsComponentReady()
	{
		// The tag-manager check must pass for every game type. Only when the game type is Hybrid
		// is the hybrid configuration also required. In the editor both native checks return true.
		if (IsGoogleTagManagerReady())
		{
			if (Configuration.Instance.gameType == GameType.Hybrid)
			{
				if (IsHybridConfigurationReady())
				{
					return true;
				}
			}
			else
			{
				return true;
			}
		}
		return false;
	}

	public OffersConfiguration GetOffersConfiguration()
	{
		// Two parts are built locally (scenarios and offers). Price flows, tiers and locale come
		// from native calls, so in the editor those three are empty strings.
		return new OffersConfiguration
		{
			ScenariosConfig = GetScenariosConfig(),
			OffersConfig = GetOffersConfig(),
			PriceFlows = GetPriceFlows(),
			TiersConfig = GetTiersConfig(),
			LocaleConfig = GetPriceLocalizations()
		};
	}

	public bool IsSyncDataReady(bool withTexture, bool withSplash)
	{
		bool result = true;
		// No info at all counts as not ready. When info exists, a missing texture or splash only
		// fails the check if the matching flag asks for it. For example, (true, false) with
		// texture set and no splash returns true.
		if (CurrentSyncInfo != null)
		{
			if (CurrentSyncInfo.texture == null && withTexture)
			{
				result = false;
			}
			if (CurrentSyncInfo.splashTexture == null && withSplash)
			{
				result = false;
			}
		}
		else
		{
			result = false;
		}
		Logger.Log("IsSyncDataReady" + result, "ADVERTIZER");
		return result;
	}

	private void OnAssetCached(CacheAssetData data)
	{
		// Copies the delegate to a local first, so a handler unsubscribing between the null check
		// and the call cannot cause a null call.
		Action<CacheAssetData> assetCached = AssetCached;
		if (assetCached != null)
		{
			assetCached(data);
		}
	}

	private IEnumerator InitializeAndStartPreload()
	{
		Initialize();
		// The do-while waits at least one second even when the component is already ready, then
		// polls once a second with no timeout.
		do
		{
			yield return new WaitForSeconds(1f);
		}
		while (!IsComponentReady());
		// A level load during the wait may already have started the preload.
		if (!preloadStarted)
		{
			PreloadSync();
		}
	}

	private static bool IsGoogleTagManagerReady()
	{
		return CallStaticBool("IsGTMReady");
	}

	private void DeserealizeAndLoadTexture(string info)
	{
		// Each of the three fallbacks sends a distinct event code: 112 for empty info, 113 for a
		// failed parse, 114 for an empty name.
		if (!string.IsNullOrEmpty(info))
		{
			JSONSerializer serializer = new JSONSerializer();
			try
			{
				CurrentSyncInfo = serializer.Deserialize<SyncGameInfo>(info);
			}
			catch (Exception)
			{
				// On a parse failure the default info is assigned, and execution still goes on to
				// the name check and Load below.
				SendEvent("Failed to deserialize json", 113L);
				CurrentSyncInfo = GetDefaultSyncInfo();
			}
			if (string.IsNullOrEmpty(CurrentSyncInfo.name))
			{
				SendEvent("Name is null or empty", 114L);
				CurrentSyncInfo.name = defaultGameName;
			}
			// Load receives the fallback textures as well as this component.
			CurrentSyncInfo.Load(this, defaultTexture, defaultSplash);
		}
		else
		{
			SendEvent("Sync info is null or empty", 112L);
			// On this path the default info is assigned without calling Load. It already holds the
			// default texture and splash.
			CurrentSyncInfo = GetDefaultSyncInfo();
		}
	}

	private SyncGameInfo GetDefaultSyncInfo()
	{
		return new SyncGameInfo
		{
			texture = defaultTexture,
			name = defaultGameName,
			splashTexture = defaultSplash
		};
	}

	private void ClearCurrentSync()
	{
		// Dispose is called before the reference is dropped. LastSyncInfo still points at the
		// disposed object.
		if (CurrentSyncInfo != null)
		{
			CurrentSyncInfo.Dispose();
			CurrentSyncInfo = null;
		}
	}

	private void PreloadSync()
	{
		// If the component is not ready, nothing changes and preloadStarted stays false, so a
		// later level load or the startup coroutine can try again.
		if (IsComponentReady())
		{
			Logger.Log("PreloadSync", "ADVERTIZER");
			preloadStarted = true;
			ClearCurrentSync();
			// Set before the native call, so resuming from a pause while the load is pending
			// retries it.
			needToPreloadAfterUnpause = true;
			CallNativePreloadFunction();
			// Stopping the old coroutine keeps at most one LoadSyncInfo polling loop running at a
			// time.
			if (syncLoader != null)
			{
				StopCoroutine(syncLoader);
			}
			syncLoader = StartCoroutine(LoadSyncInfo());
		}
	}

	private void CallNativePreloadFunction()
	{
		CallStatic("PreloadSync", true);
	}

	private void ScenesManager_LevelLoaded()
	{
		// Level loads only trigger a preload while none has started since startup or since the
		// last LaunchSync.
		if (!preloadStarted)
		{
			PreloadSync();
		}
	}

	private void ReadBetAdParams()
	{
		nextLevelBetAd = PersistenceManager.GetInt("NextLevelBetAd", -1);
		nextLevelProgressBetAd = PersistenceManager.GetFloat("NextLevelProgressBetAd", 0f);
		// -1 means nothing was stored yet. If GameLogic is null, the value stays -1 and nothing is
		// persisted, so the next Start tries again.
		if (nextLevelBetAd == -1 && GameContext.GameLogic != null)
		{
			Diamonds diamonds = GameContext.GameLogic.Diamonds;
			// The first threshold is level 2 when the player is at level 1 or below. Otherwise it
			// is the current level, for example level 5 gives 5 at a random progress within it.
			nextLevelBetAd = ((diamonds.CurrentLevel <= 1) ? 2 : diamonds.CurrentLevel);
			nextLevelProgressBetAd = UnityEngine.Random.Range(0.1f, 0.9f);
			PersistenceManager.SetInt("NextLevelBetAd", nextLevelBetAd);
			PersistenceManager.SetFloat("NextLevelProgressBetAd", nextLevelProgressBetAd);
		}
		Logger.LogFormat("ReadBetAdParams NextLevelBetAd - {0}  ; NextLevelProgressBetAd - {1} ", "ADVERTIZER", nextLevelBetAd, nextLevelProgressBetAd);
	}

	private static string GetAdditionalSyncInfo()
	{
		return CallStaticString("GetAdditionalSyncInfo");
	}

	/// <summary>
	/// Polls once a second with no timeout. If the native side never reports ready, this keeps
	/// running until the next preload replaces it or the object is destroyed.
	/// </summary>
	private IEnumerator LoadSyncInfo()
	{
		while (!IsSyncReady())
		{
			yield return new WaitForSeconds(1f);
		}
		// Cleared once the native side is ready, so a later resume does not start a redundant
		// preload.
		needToPreloadAfterUnpause = false;
		string info = GetAdditionalSyncInfo();
		DeserealizeAndLoadTexture(info);
	}

	private static void CallStatic(string methodName, bool sendError, params object[] args)
	{
		// In the editor the native call is skipped entirely and nothing is reported.
		if (!Application.isEditor)
		{
			try
			{
				AndroidJavaClass.CallStatic(methodName, args);
			}
			catch (Exception ex)
			{
				// When sendError is false, failures are dropped silently, with no event and no log
				// line.
				if (sendError)
				{
					SendEvent("error during slib bridge function call", 100L);
					Logger.LogError(ex.Message, "UNGROUPED");
				}
			}
		}
	}

	private static bool CallStaticBool(string methodName, params object[] args)
	{
		if (!Application.isEditor)
		{
			try
			{
				// The native side returns an int, and any value above zero means true. An
				// exception yields false after the error event.
				return AndroidJavaClass.CallStatic<int>(methodName, args) > 0;
			}
			catch (Exception ex)
			{
				SendEvent("error during slib bridge function call", 100L);
				Logger.LogError(ex.Message, "UNGROUPED");
				return false;
			}
		}
		// Every bool query is true in the editor, so readiness checks and polling loops finish
		// immediately there.
		return true;
	}

	private static AndroidJavaClass AndroidJavaClass
	{
		get
		{
			// Created on first access and then reused by every later native call.
			if (androidJavaClass == null)
			{
				androidJavaClass = new AndroidJavaClass("com.lanrizo.slib.Bridge");
			}
			return androidJavaClass;
		}
	}

	private static string CallStaticString(string methodName, params object[] args)
	{
		if (!Application.isEditor)
		{
			try
			{
				return AndroidJavaClass.CallStatic<string>(methodName, args);
			}
			catch (Exception ex)
			{
				SendEvent("error during slib bridge function call", 100L);
				Logger.LogError(ex.Message, "UNGROUPED");
			}
		}
		// Reached in the editor and after an exception, so callers get an empty string rather than
		// null in those cases.
		return string.Empty;
	}
}
