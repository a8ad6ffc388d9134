using System.Collections.Generic;

namespace Assets.Scripts.Controllers.AssetBundles.Entities
{
    /// <summary>
    /// A bundle of the configuration, or one made from a url.
    /// </summary>
    public class AssetBundleData
    {
        private readonly string url;

        public AssetBundleData(string url)
        {
            this.url = url;
        }

        public string Name { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// The bundle's file on the bundle server.
        /// </summary>
        public string Path { get; set; }

        public string[] IncludeAssets { get; set; } = new string[0];

        /// <summary>
        /// The url it was made from, else the bundle server's address and Path.
        /// </summary>
        public virtual string GetUrl()
        {
            return url ?? Configuration.Instance.assetBundlesUrl + "/" + Path;
        }
    }

    /// <summary>
    /// A bundle with one file per language: Path holds {0} where the language goes.
    /// </summary>
    public class LocalizationAssetBundleData : AssetBundleData
    {
        private string language;

        public LocalizationAssetBundleData(string url) : base(url)
        {
        }

        public string[] Languages { get; set; } = new string[0];

        public bool IsSupportLanguage(string language)
        {
            return System.Array.IndexOf(Languages, language) >= 0;
        }

        public void SetLanguage(string language)
        {
            this.language = language;
        }

        public override string GetUrl()
        {
            return string.Format(base.GetUrl(), language);
        }
    }

    /// <summary>
    /// The asset bundles configuration shipped in streaming assets (assetbundles.json).
    /// </summary>
    public class AssetBundlesConfigData
    {
        public List<AssetBundleData> SceneBundles { get; set; } = new List<AssetBundleData>();

        public List<AssetBundleData> AssetBundles { get; set; } = new List<AssetBundleData>();

        public List<LocalizationAssetBundleData> LocalizationAssetBundles { get; set; } = new List<LocalizationAssetBundleData>();
    }
}
