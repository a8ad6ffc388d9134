using System.Collections;
using UnityEngine;

namespace Symphony.Unity.Common.Networking
{
    /// <summary>
    /// The game that the native side synced: its name, and its icon and splash downloaded from their URLs.
    /// </summary>
    public class SyncGameInfo
    {
        public string name;

        public string iconUrl;

        public string splashUrl;

        public Texture2D texture;

        public Texture2D splashTexture;

        private Texture2D defaultTexture;

        private Texture2D defaultSplash;

        /// <summary>
        /// Downloads both textures in a coroutine on the owner; one that fails falls back to its default.
        /// </summary>
        public void Load(MonoBehaviour owner, Texture2D defaultTexture, Texture2D defaultSplash)
        {
            this.defaultTexture = defaultTexture;
            this.defaultSplash = defaultSplash;
            owner.StartCoroutine(LoadTextures());
        }

        /// <summary>
        /// Destroys the downloaded textures; the defaults stay.
        /// </summary>
        public void Dispose()
        {
            if (texture != defaultTexture)
                Object.Destroy(texture);
            if (splashTexture != defaultSplash)
                Object.Destroy(splashTexture);
        }

        private IEnumerator LoadTextures()
        {
            var icon = new WWW(iconUrl);
            while (!icon.isDone)
                yield return null;
            texture = icon.texture ?? defaultTexture;

            var splash = new WWW(splashUrl);
            while (!splash.isDone)
                yield return null;
            splashTexture = splash.texture ?? defaultSplash;
            Logger.LogFormat("Sync game {0} loaded, icon: {1}, splash: {2}", "ADVERTIZER", name, texture == defaultTexture ? "default" : iconUrl, splashTexture == defaultSplash ? "default" : splashUrl);
        }
    }

    public class CacheAssetData
    {
        public string AssetName { get; set; }

        public string LocalUrl { get; set; }

        public string Error { get; set; }

        public bool HasError { get; set; }
    }
}
