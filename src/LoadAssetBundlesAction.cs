/*
 * An executing action that loads only those bundles which ResourcesManager says still need
 * loading. The inner LinearMultyAction runs them in sequence: show popup, one
 * CheckAssetBundleAction per bundle, hide popup. The three constructors differ only in how they
 * collect bundle names. Execute and NextActions delegate to the inner action, which
 * LoadAssetBundles builds in every constructor.
 */
using System;
using System.Collections.Generic;
using Slots.GameFlow;

public sealed class LoadAssetBundlesAction : ExecutingAction
{
    public LoadAssetBundlesAction(IEnumerable<string> assetBundles, ResourcesManager resourcesManager)
    {
        var neededBundles = GetNeededAssetBundles(assetBundles, resourcesManager);

        LoadAssetBundles(neededBundles, resourcesManager);
    }

    public LoadAssetBundlesAction(Game game, ResourcesManager resourcesManager)
    {
        Scene scene = game.Scene;

        var bundles = new List<string>(scene.GetAllAssetBundles());
        if (!string.IsNullOrEmpty(scene.AssetBundleContainer))
            bundles.Add(scene.AssetBundleContainer);

        // popup is readonly and only this constructor assigns it, and only when something needs
        // loading. In the other constructors the show and hide steps do nothing.
        IList<string> neededBundles = GetNeededAssetBundles(bundles, resourcesManager);
        if(neededBundles.Count > 0)
            popup = BaseGenericSingleton<PopupsManager>.Instance.gameIsBeingDownloadedPopup;
        
        LoadAssetBundles(neededBundles, resourcesManager);
    }

    public LoadAssetBundlesAction(Scene scene, ResourcesManager resourcesManager)
    {
        var bundles = new List<string>(scene.GetAllAssetBundles());
        if (!string.IsNullOrEmpty(scene.AssetBundleContainer))
			bundles.Add(scene.AssetBundleContainer);

        IList<string> neededBundles = GetNeededAssetBundles(bundles, resourcesManager);

        LoadAssetBundles(neededBundles, resourcesManager);
    }

    public override ExecutingAction[] NextActions 
	{
		get { return executingAction.NextActions; }
		set { executingAction.NextActions = value; }
	}

	/// <summary>
	/// Averages the per-bundle progress. With three bundles at 1, 0.5 and 0, the result is (1 + 0.5
	/// + 0) / 3 = 0.5.
	/// </summary>
	public float Progress
	{
		get
		{
            if (allLoaded)
                return 1f;

			if(assetBundleActions.Count == 0)
				return 0f;

			var approximateProgress = 1f/assetBundleActions.Count;

			var progress = 0f;
			foreach(var bundleAction in assetBundleActions)
			{
				progress += bundleAction.Progress*approximateProgress;
			}
			return progress;
		}
	}

	public override void Execute()
	{
		executingAction.Execute();
	}

    /// <summary>
    /// Duplicate names in the input are not removed, so they produce repeated load steps.
    /// </summary>
    private IList<string> GetNeededAssetBundles(IEnumerable<string> assetBundles, ResourcesManager resourcesManager)
    {
        var loadList = new List<string>();
        foreach (var assetBundleName in assetBundles)
            if (resourcesManager.IsAssetBundleNeedToBeLoaded(assetBundleName))
                loadList.Add(assetBundleName);

        return loadList;
    }

    private void LoadAssetBundles(IList<string> assetBundles, ResourcesManager resourcesManager)
    {
        var assetBundlesCount = assetBundles.Count;

        // allLoaded makes Progress report 1 at once when there is nothing to load.
        if (assetBundlesCount == 0)
        {
            allLoaded = true;
            executingAction = new FunctionalityAction();
            return;
        }

        // Capacity is two above the bundle count, for the popup show and hide steps that surround
        // the bundle actions.
        var actions = new List<ExecutingAction>(assetBundlesCount + 2);
        actions.Add(new FunctionalityAction(() => 
            {
                if(popup != null)
                    popup.Show();
            }));
        for (int i = 0; i < assetBundlesCount; i++)
        {
            string assetBundle = assetBundles[i];
            var loadAssetBundleAction = new CheckAssetBundleAction(assetBundle, resourcesManager);
            actions.Add(loadAssetBundleAction);
            assetBundleActions.Add(loadAssetBundleAction);
        }

        actions.Add(new FunctionalityAction(() => 
            {
                if(popup != null)
                    popup.Hide();
            }));

        executingAction = new LinearMultyAction(actions.ToArray());
    }

	private bool allLoaded = false;
	private ExecutingAction executingAction;
	private readonly List<CheckAssetBundleAction> assetBundleActions = new List<CheckAssetBundleAction>();

    private readonly Popup popup;
}
