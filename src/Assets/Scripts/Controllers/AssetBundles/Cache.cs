/*
 * Thin wrappers over the engine's bundle cache and its WWW downloads: Cache reports readiness and
 * cached versions and starts a cache-or-download load, returning a Loader whose properties read
 * straight through to the underlying WWW until Dispose releases it.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Controllers.AssetBundles
{
    /// <summary>
    /// The engine's bundle cache, by url and version.
    /// </summary>
    public static class Cache
    {
        public static bool IsReady
        {
            get { return Caching.ready; }
        }

        public static bool IsVersionCached(string url, int version)
        {
            return Caching.IsVersionCached(url, version);
        }

        public static Loader GetLoader(string url, int version)
        {
            return new Loader(WWW.LoadFromCacheOrDownload(url, version));
        }
    }

    /// <summary>
    /// One bundle download.
    /// </summary>
    public class Loader : IDisposable
    {
        private readonly WWW www;

        public Loader(string url) : this(new WWW(url))
        {
        }

        /// <summary>
        /// Internal, so only this assembly wraps an existing request, as GetLoader does; the public
        /// constructor downloads by url without the version cache.
        /// </summary>
        internal Loader(WWW www)
        {
            this.www = www;
        }

        public bool IsDone
        {
            get { return www.isDone; }
        }

        public string Error
        {
            get { return www.error; }
        }

        public float Progress
        {
            get { return www.progress; }
        }

        public AssetBundle AssetBundle
        {
            get { return www.assetBundle; }
        }

        public void Dispose()
        {
            www.Dispose();
        }
    }
}
