using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Runs an action, trying again after retryInterval when it throws, up to retryCount tries in
/// all. When every try fails, the collected exceptions are thrown together.
/// </summary>
public static class Retry
{
    public static void Do(Action action, TimeSpan retryInterval, int retryCount = 3)
    {
        List<Exception> exceptions = new List<Exception>();

        for (int retry = 0; retry < retryCount; retry++)
        {
            try
            {
                if (retry > 0)
                {
                    Thread.Sleep(retryInterval);
                }
                action();
                return;
            }
            catch (Exception ex)
            {
                Logger.Warn("Retry " + (retry + 1) + "/" + retryCount + " failed: " + ex.Message);
                exceptions.Add(ex);
            }
        }

        throw new AggregateException(exceptions);
    }
}
