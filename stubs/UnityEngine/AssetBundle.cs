// Stand-in for the Unity engine (UnityEngine): an asset bundle here is a text file naming its assets, one a line.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly HashSet<string> assetNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Object> loadedAssets = new List<Object>();

        internal AssetBundle(string text)
        {
            foreach (var line in text.Split('\n'))
            {
                if (line.Trim().Length > 0)
                    assetNames.Add(line.Trim());
            }
        }

        public Object Load(string name)
        {
            if (destroyed || !assetNames.Contains(name))
                return null;

            var asset = new Object { name = name };
            loadedAssets.Add(asset);
            return asset;
        }

        /// <summary>
        /// Completes at once here. In Unity the request completes over later frames.
        /// </summary>
        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            return new AssetBundleRequest { asset = Load(name) };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var asset in loadedAssets)
                    Destroy(asset);
            }
            destroyed = true;
        }
    }

    public class AssetBundleRequest
    {
        public Object asset { get; internal set; }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }

        public int height { get; private set; }
    }
}
