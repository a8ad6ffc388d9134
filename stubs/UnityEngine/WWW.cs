// Stand-in for the Unity engine (UnityEngine): WWW and Caching download for real, from file paths,
// file:// and http:// URLs; the cache keeps each url and version in a folder under persistentDataPath.
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Task<byte[]> download;
        private AssetBundle loadedAssetBundle;

        public WWW(string url) : this(url, Fetch(url))
        {
        }

        private WWW(string url, Task<byte[]> download)
        {
            this.url = url;
            this.download = download;
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return download.IsCompleted; }
        }

        public float progress
        {
            // Only ever 0 or 1 here. Unity reports the fraction downloaded.
            get { return isDone ? 1f : 0f; }
        }

        public string error
        {
            get { return download.IsFaulted ? download.Exception.GetBaseException().Message : null; }
        }

        public byte[] bytes
        {
            get { return download.IsCompletedSuccessfully ? download.Result : null; }
        }

        /// <summary>
        /// A PNG image's texture, sized from its header; null for anything else.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                var data = bytes;
                if (data == null || data.Length < 24 || Encoding.ASCII.GetString(data, 1, 3) != "PNG")
                    return null;
                return new Texture2D(ReadInt(data, 16), ReadInt(data, 20)) { name = Path.GetFileName(url) };
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (loadedAssetBundle == null && bytes != null)
                    loadedAssetBundle = new AssetBundle(Encoding.UTF8.GetString(bytes)) { name = Path.GetFileName(url) };
                return loadedAssetBundle;
            }
        }

        /// <summary>
        /// Does nothing here. Unity's Dispose stops and frees the request.
        /// </summary>
        public void Dispose()
        {
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url, Caching.Fetch(url, version));
        }

        internal static async Task<byte[]> Fetch(string url)
        {
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                var response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync();
            }
            return await File.ReadAllBytesAsync(url.StartsWith("file://") ? new Uri(url).LocalPath : url);
        }

        private static int ReadInt(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }

    public static class Caching
    {
        public static bool ready
        {
            // Always true here. Unity's cache may not be ready at startup.
            get { return true; }
        }

        public static bool IsVersionCached(string url, int version)
        {
            return File.Exists(CachePath(url, version));
        }

        internal static async Task<byte[]> Fetch(string url, int version)
        {
            var path = CachePath(url, version);
            if (File.Exists(path))
                return await File.ReadAllBytesAsync(path);

            var data = await WWW.Fetch(url);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            await File.WriteAllBytesAsync(path, data);
            return data;
        }

        private static string CachePath(string url, int version)
        {
            var key = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url)));
            return Path.Combine(Application.persistentDataPath, "Cache", key + "_" + version);
        }
    }
}
