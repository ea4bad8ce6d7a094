// Stand-in for BestHTTP.Caching: there is no cache here, so maintenance does nothing and the sizes are zero.
using System;

namespace BestHTTP.Caching
{
    public sealed class HTTPCacheMaintananceParams
    {
        public HTTPCacheMaintananceParams(TimeSpan deleteOlder, ulong maxCacheSize)
        {
        }
    }

    public static class HTTPCacheService
    {
        public static void BeginMaintainence(HTTPCacheMaintananceParams maintananceParam) { }

        public static ulong GetCacheSize() { return 0; }

        public static int GetCacheEntityCount() { return 0; }
    }
}
