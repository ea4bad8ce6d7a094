using System;
using BestHTTP;
using UnityEngine;

/// <summary>
/// Yield instruction that GETs url and waits for the reply. onDone gets the finished request
/// when the server answered with success; otherwise onFail runs.
/// </summary>
public class WaitForDownload : CustomYieldInstruction
{
    private bool isDone;

    public override bool keepWaiting
    {
        get { return !isDone; }
    }

    public WaitForDownload(string url, Action<HTTPRequest> onDone, Action onFail)
    {
        Logger.Info("Downloading " + url);
        HTTPRequest request = new HTTPRequest(new Uri(url), (HTTPRequest req, HTTPResponse resp) =>
        {
            if (req.State == HTTPRequestStates.Finished && resp != null && resp.IsSuccess)
            {
                if (onDone != null)
                {
                    onDone(req);
                }
            }
            else
            {
                Logger.Warn("Download failed: " + url);
                if (onFail != null)
                {
                    onFail();
                }
            }
            isDone = true;
        });
        request.Send();
    }
}
