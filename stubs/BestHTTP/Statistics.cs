// Stand-in for BestHTTP.Statistics: the figures HTTPManager.GetGeneralStatistics reports (no cache, no queue here).
using System;

namespace BestHTTP.Statistics
{
    [Flags]
    public enum StatisticsQueryFlags : byte
    {
        Connections = 0x01,
        Cache = 0x02,
        Cookies = 0x04,
        All = 0xFF
    }

    public struct GeneralStatistics
    {
        public int Connections;
        public int ActiveConnections;
        public int FreeConnections;
        public int RecycledConnections;
        public int RequestsInQueue;
    }
}
