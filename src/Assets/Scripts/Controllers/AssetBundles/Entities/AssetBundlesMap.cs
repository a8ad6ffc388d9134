/*
 * Indexes configured asset bundles two ways: by bundle name, and by normalized asset path prefix.
 * With the prefix index, an asset path resolves to the bundle that holds it and to a path relative
 * to that bundle. The constructor registers scene bundles by name only, and regular and
 * localization bundles once for each included asset path. It then sorts the prefixes in descending
 * order so that a longer prefix comes before a shorter one it extends. SetLanguage forwards the
 * language to every localization bundle. CreateAssetBundleDataByUrl adds entries named by URL at
 * runtime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Assets.Scripts.Controllers.AssetBundles.Entities
{
    public class AssetBundlesMap
    {
        public AssetBundlesMap(AssetBundlesConfigData configData)
        {
            assetBundlesByName = new Dictionary<string, AssetBundleData>();
            assetBundlesByPath = new Dictionary<string, AssetBundleData>();
            assetBundlesPathList = new List<string>();

            foreach (var sceneBundle in configData.SceneBundles)
            {
                // Dictionary.Add throws if two scene bundles share a name.
                assetBundlesByName.Add(sceneBundle.Name, sceneBundle);
            }

            foreach (var bundle in configData.AssetBundles)
            {
                foreach (var asset in bundle.IncludeAssets)
                {
                    AddBundleToMap(asset, bundle);
                }
            }

            foreach (var bundle in configData.LocalizationAssetBundles)
            {
                foreach (var asset in bundle.IncludeAssets)
                {
                    AddBundleToMap(asset, bundle);                
                }
            }

            assetBundlesPathList = assetBundlesPathList.OrderByDescending(ab => ab).ToList();
        }

        public AssetBundleData FindBundleByName(string bundleName)
        {
            AssetBundleData result; 

            if (!assetBundlesByName.TryGetValue(bundleName, out result))
            {
                Logger.LogErrorFormat("Asset bundle {0} was not found in configuration.", Common.ASSET_BUNDLES, bundleName);
                throw new InvalidOperationException("Asset bundle " + bundleName + " was not found.");
            }

            return result;

        }

        public AssetBundleData FindBundleByPath(string assetPath, out string relativeAssetPath)
        {
            Logger.LogFormat("FindBundleByPath {0}", Common.ASSET_BUNDLES, assetPath);

            var normalizedPath = NormalizePath(assetPath);
            string bundlePath = null;

            foreach (var bundlePathCand in assetBundlesPathList)
            {
                if (normalizedPath.StartsWith(bundlePathCand))
                {
                    bundlePath = bundlePathCand;
                    break;
                }
            }

            if (bundlePath == null)
            {
                relativeAssetPath = null;
                Logger.LogErrorFormat("Could not find corresponding asset bundle for asset: {0}", Common.ASSET_BUNDLES, assetPath);
                return null;
            }
            
            // On an exact match the relative path is the full normalized path, not an empty
            // string.
            if (normalizedPath.Equals(bundlePath))
            {
                relativeAssetPath = bundlePath;
            }
            else
            {
                relativeAssetPath = normalizedPath.Substring(bundlePath.Length).Trim(trimChars);
            }
            
            return assetBundlesByPath[bundlePath];
        }

        private readonly char[] trimChars = new[] { '\\' };

        public void SetLanguage(Language language)
        {
            Logger.LogFormat("SetLanguage {0}", Common.ASSET_BUNDLES, language.ToString());
            foreach (var assetBundleData in assetBundlesByName)
            {
                var localizationData = assetBundleData.Value as LocalizationAssetBundleData;
                if (localizationData != null)
                {
                    localizationData.SetLanguage(language.ToString());
                }
            }
        }

        /// <summary>
        /// A path with an extension is reduced to its bare file name: "Art/UI/star.png" becomes
        /// "star", so its folders are dropped. A path without an extension is kept as a folder
        /// prefix. The first bundle to claim a path keeps it. Re-adding the same bundle object once
        /// for each of its assets is allowed, but a different object with a name already
        /// registered, including a scene bundle's name, throws.
        /// </summary>
        private void AddBundleToMap(string path, AssetBundleData assetBundleData)
        {
            if (Path.HasExtension(path))
                path = Path.GetFileNameWithoutExtension(path);

            var normalizedPath = NormalizePath(path);
            if (!assetBundlesByPath.ContainsKey(normalizedPath))
            {
                assetBundlesByPath[normalizedPath] = assetBundleData;
                assetBundlesPathList.Add(normalizedPath);
            }

            AssetBundleData existingBundle;
            if (assetBundlesByName.TryGetValue(assetBundleData.Name, out existingBundle) && existingBundle != assetBundleData)
            {
                Logger.LogErrorFormat("There're multiple asset bundles with the same name: {0}", Common.ASSET_BUNDLES, assetBundleData.Name);
                throw new InvalidOperationException("There're multiple asset bundles with the same name: " + assetBundleData.Name);
            }

            assetBundlesByName[assetBundleData.Name] = assetBundleData;
        }

        private string NormalizePath(string sourcePath)
        {
            return sourcePath.ToLowerInvariant().Replace('/', '\\').Trim().Trim(trimChars);
        }

        /// <summary>
        /// The URL serves as the bundle name. If that name already exists, it is returned as is and
        /// the stored version is not updated. The returned name works with FindBundleByName.
        /// </summary>
        public string CreateAssetBundleDataByUrl(string url, int version)
        {
            AssetBundleData assetBundleData;
            if (!assetBundlesByName.TryGetValue(url, out assetBundleData))
            {
                assetBundleData = new AssetBundleData(url)
                {
                    Name = url,
                    Version = version
                };
                assetBundlesByName[assetBundleData.Name] = assetBundleData;
            }

            return assetBundleData.Name;
        }

        private readonly Dictionary<string, AssetBundleData> assetBundlesByName;
        private readonly Dictionary<string, AssetBundleData> assetBundlesByPath;
        private readonly List<string> assetBundlesPathList;

        private List<AssetBundleData> assetBundlesSearchList;
    }
}
