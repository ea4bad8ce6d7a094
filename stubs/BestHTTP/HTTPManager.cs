// Stand-in for BestHTTP's HTTPManager: global settings and one shared HttpClient.
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using BestHTTP.Statistics;

namespace BestHTTP
{
    public static class HTTPManager
    {
        public static bool KeepAliveDefaultValue = true;
        public static byte MaxConnectionPerServer = 4;
        public static TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
        public static TimeSpan RequestTimeout = TimeSpan.FromSeconds(60);

        private static readonly object clientLock = new object();
        private static HttpClient client;
        private static int inFlight;

        // Made on first use, with the settings in force then.
        internal static HttpClient Client
        {
            get
            {
                lock (clientLock)
                {
                    if (client == null)
                    {
                        SocketsHttpHandler handler = new SocketsHttpHandler
                        {
                            AutomaticDecompression = DecompressionMethods.All,
                            MaxConnectionsPerServer = Math.Max(1, (int)MaxConnectionPerServer),
                            ConnectTimeout = ConnectTimeout > TimeSpan.Zero ? ConnectTimeout : TimeSpan.FromSeconds(20),
                            UseCookies = false,
                        };
                        client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
                    }
                    return client;
                }
            }
        }

        internal static void RequestStarted() { Interlocked.Increment(ref inFlight); }
        internal static void RequestEnded() { Interlocked.Decrement(ref inFlight); }

        public static GeneralStatistics GetGeneralStatistics(StatisticsQueryFlags queryFlags)
        {
            GeneralStatistics stats = new GeneralStatistics();
            // Connections and ActiveConnections both get the number of requests in flight, not
            // BestHTTP's pooled and active connection counts. Every other statistic keeps its
            // default.
            if ((queryFlags & StatisticsQueryFlags.Connections) != 0)
            {
                int active = Volatile.Read(ref inFlight);
                stats.Connections = active;
                stats.ActiveConnections = active;
            }
            return stats;
        }
    }
}
