// Stand-in for BestHTTP.Caching: there is no cache here, so maintenance does nothing and the sizes are zero.
using System;

namespace BestHTTP.Caching
{
    public sealed class HTTPCacheMaintananceParams
    {
        public TimeSpan DeleteOlder { get; private set; }
        public ulong MaxCacheSize { get; private set; }

        public HTTPCacheMaintananceParams(TimeSpan deleteOlder, ulong maxCacheSize)
        {
            DeleteOlder = deleteOlder;
            MaxCacheSize = maxCacheSize;
        }
    }

    public static class HTTPCacheService
    {
        public static void BeginMaintainence(HTTPCacheMaintananceParams maintananceParam) { }

        public static ulong GetCacheSize() { return 0; }

        public static int GetCacheEntityCount() { return 0; }
    }
}
