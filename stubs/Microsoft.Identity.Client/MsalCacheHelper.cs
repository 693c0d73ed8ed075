/*
 * Plain stand-in for Microsoft.Identity.Client.Extensions.Msal, the maker's own token cache
 * package: a registered cache is read from its file and written back after each sign-in, so a
 * later run signs in silently. The file is plain JSON (account to access token), not encrypted.
 */
using System.Text.Json;

namespace Microsoft.Identity.Client.Extensions.Msal
{
    public class StorageCreationPropertiesBuilder
    {
        private readonly string path;

        public StorageCreationPropertiesBuilder(string cacheFileName, string cacheDirectory)
        {
            this.path = Path.Combine(cacheDirectory, cacheFileName);
        }

        public StorageCreationProperties Build() => new StorageCreationProperties(this.path);
    }

    public class StorageCreationProperties
    {
        internal StorageCreationProperties(string cacheFilePath)
        {
            this.CacheFilePath = cacheFilePath;
        }

        internal string CacheFilePath { get; }
    }

    public class MsalCacheHelper
    {
        private readonly StorageCreationProperties properties;

        private MsalCacheHelper(StorageCreationProperties properties)
        {
            this.properties = properties;
        }

        public static Task<MsalCacheHelper> CreateAsync(StorageCreationProperties storageCreationProperties) =>
            Task.FromResult(new MsalCacheHelper(storageCreationProperties));

        public void RegisterCache(ITokenCache tokenCache)
        {
            var cache = (TokenCache)tokenCache;
            string path = this.properties.CacheFilePath;
            if (File.Exists(path))
            {
                foreach (var entry in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)))
                {
                    cache.Tokens.TryAdd(entry.Key, entry.Value);
                }
            }

            cache.Persist = () =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(cache.Tokens));
            };
        }
    }
}
