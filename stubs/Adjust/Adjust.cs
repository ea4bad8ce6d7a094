// Stand-in for the Adjust SDK (com.adjust.sdk): plain stand-in, no attribution service; no adid, an empty Google ad id.
using System;
using UnityEngine;

namespace com.adjust.sdk
{
    public class Adjust
    {
        public static string getAdid()
        {
            return null;
        }

        public static void getGoogleAdId(Action<string> onDeviceIdsRead)
        {
            // The real SDK answers from a background read; here the empty answer comes on the next frame.
            if (onDeviceIdsRead != null)
                EngineLoop.Post(() => onDeviceIdsRead(string.Empty));
        }
    }
}
