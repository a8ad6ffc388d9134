using UnityEngine;

/// <summary>
/// Owns the asset bundles manager on its own object.
/// </summary>
public class ResourcesManager : MonoBehaviour
{
    public AssetsBundlesManager AssetsBundlesManager { get; private set; }

    protected void Awake()
    {
        AssetsBundlesManager = gameObject.AddComponent<AssetsBundlesManager>();
    }

    public bool IsAssetBundleNeedToBeLoaded(string assetBundleName)
    {
        return AssetsBundlesManager.IsAssetBundleNeedToBeLoaded(assetBundleName);
    }
}
