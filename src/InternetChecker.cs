using System;
using BestHTTP;
using UnityEngine;

/// <summary>
/// Checks whether the game server can be reached after a connection error, and logs the result.
/// </summary>
public class InternetChecker : Singleton<InternetChecker>
{
    public void Check()
    {
        HTTPRequest request = new HTTPRequest(new Uri(Constants.HTTPS_HOST), HTTPMethods.Get, (HTTPRequest req, HTTPResponse resp) =>
        {
            if (resp != null)
            {
                Logger.Info("InternetChecker: server reachable (" + resp.StatusCode + ")");
            }
            else
            {
                Logger.Warn("InternetChecker: no internet connection (" + req.State + ")");
            }
        });
        request.Send();
    }
}
