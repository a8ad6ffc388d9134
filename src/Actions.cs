/*
 * Chains callbacks: each action does its own work and then calls its NextActions, so completion
 * drives what runs next, whether it happens at once or later from an event. LinearMultyAction puts
 * its children in sequence by rewiring each child's NextActions to continue with the following
 * index. CheckAssetBundleAction finishes only when the bundle manager reports its bundle loaded.
 */
using System;

/// <summary>
/// An action that, once done, executes its NextActions.
/// </summary>
public abstract class ExecutingAction
{
    public virtual ExecutingAction[] NextActions { get; set; }

    public abstract void Execute();

    protected void ExecuteNextActions()
    {
        // Read once so the null check and the loop see the same array.
        var nextActions = NextActions;
        if (nextActions == null)
            return;

        foreach (var action in nextActions)
            action.Execute();
    }
}

public class FunctionalityAction : ExecutingAction
{
    private readonly Action action;

    public FunctionalityAction()
    {
    }

    public FunctionalityAction(Action action)
    {
        this.action = action;
    }

    public override void Execute()
    {
        if (action != null)
            action();
        ExecuteNextActions();
    }
}

/// <summary>
/// Executes its actions one after another, each when the one before is done.
/// </summary>
public class LinearMultyAction : ExecutingAction
{
    private readonly ExecutingAction[] actions;

    public LinearMultyAction(ExecutingAction[] actions)
    {
        this.actions = actions;
    }

    public override void Execute()
    {
        ExecuteFrom(0);
    }

    private void ExecuteFrom(int index)
    {
        // An empty list reaches this at once and completes straight away; otherwise the last
        // child's continuation lands here.
        if (index == actions.Length)
        {
            ExecuteNextActions();
            return;
        }

        // Each child's NextActions is replaced, so anything set on it before is dropped; the
        // lambda captures index, e.g. child 0 continues with ExecuteFrom(1).
        actions[index].NextActions = new ExecutingAction[] { new FunctionalityAction(() => ExecuteFrom(index + 1)) };
        actions[index].Execute();
    }
}

/// <summary>
/// Loads one bundle when it needs to be loaded, and is done when it is.
/// </summary>
public class CheckAssetBundleAction : ExecutingAction
{
    private readonly string assetBundleName;
    private readonly AssetsBundlesManager assetsBundlesManager;

    public CheckAssetBundleAction(string assetBundleName, ResourcesManager resourcesManager)
    {
        this.assetBundleName = assetBundleName;
        assetsBundlesManager = resourcesManager.AssetsBundlesManager;
    }

    public float Progress { get; private set; }

    public override void Execute()
    {
        // A bundle that needs no load completes synchronously with full progress.
        if (!assetsBundlesManager.IsAssetBundleNeedToBeLoaded(assetBundleName))
        {
            Progress = 1f;
            ExecuteNextActions();
            return;
        }

        // Subscribed before LoadAssetBundle is called, so an event raised from within that call is
        // still received.
        assetsBundlesManager.AssetBundleLoadProgress += OnAssetBundleLoadProgress;
        assetsBundlesManager.AssetBundleLoaded += OnAssetBundleLoaded;
        assetsBundlesManager.LoadAssetBundle(assetBundleName);
    }

    private void OnAssetBundleLoadProgress(object sender, LoadAssetBundleProgressEventArgs e)
    {
        if (e.AssetBundleName == assetBundleName)
            Progress = e.Progress;
    }

    /// <summary>
    /// A failed load stops here: the next actions run only after a loaded bundle.
    /// </summary>
    private void OnAssetBundleLoaded(object sender, LoadAssetBundleEventArgs e)
    {
        if (e.AssetBundleName != assetBundleName)
            return;

        // Events for other bundles pass through; both handlers are removed on this bundle's
        // result, success or error, so a later load of the same name does not run this action
        // again.
        assetsBundlesManager.AssetBundleLoadProgress -= OnAssetBundleLoadProgress;
        assetsBundlesManager.AssetBundleLoaded -= OnAssetBundleLoaded;
        if (!string.IsNullOrEmpty(e.Error))
        {
            Logger.LogErrorFormat("Asset bundle {0} was not loaded: {1}", Common.ASSET_BUNDLES, assetBundleName, e.Error);
            return;
        }

        Progress = 1f;
        ExecuteNextActions();
    }
}
