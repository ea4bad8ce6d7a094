/*
 * Downloads images a few at a time. Requests wait in a first-in-first-out queue, and at most
 * MAX_ACTIVE_DOWNLOADS HTTP requests run at once. Each finished request frees its slot and calls
 * startNext, so downloads start in the order they were asked for. A caller gets a WaitForCallback
 * whose action queues the URL. The Result holds the URL, a success flag and the raw bytes, which
 * become a texture only on request.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;

/// <summary>
/// Downloads images (profile pictures, lobby art) a few at a time, in the order asked for.
/// </summary>
public class ImageDownloadQueue : Singleton<ImageDownloadQueue>
{
    public class Result
    {
        public string URL;
        public bool IsSuccess;
        private byte[] data;

        public Result(string url, bool isSuccess, byte[] data)
        {
            URL = url;
            IsSuccess = isSuccess;
            this.data = data;
        }

        /// <summary>
        /// A new texture decoded from the downloaded bytes.
        /// </summary>
        public Texture2D CreateTextureFromReceivedData()
        {
            // Begins as a 2x2 texture that LoadImage resizes to the decoded image; a failed result
            // has no bytes and gives back the plain 2x2 texture. Every call makes a new texture.
            Texture2D texture = new Texture2D(2, 2);
            texture.name = URL;
            if (data != null)
            {
                texture.LoadImage(data);
            }
            return texture;
        }
    }

    private const int MAX_ACTIVE_DOWNLOADS = 4;

    private Queue<KeyValuePair<string, Action<Result>>> pending = new Queue<KeyValuePair<string, Action<Result>>>();
    private int activeDownloads = 0;

    /// <summary>
    /// Queues url; yield on the returned instruction and read its Result.
    /// </summary>
    public WaitForCallback<Result> Coroutine(string url)
    {
        return new WaitForCallback<Result>((Action<Result> done) =>
        {
            pending.Enqueue(new KeyValuePair<string, Action<Result>>(url, done));
            startNext();
        });
    }

    private void startNext()
    {
        // Keeps starting requests until four are active or the queue is empty. A malformed URL is
        // answered at once with a failed Result and takes no slot.
        while (activeDownloads < MAX_ACTIVE_DOWNLOADS && pending.Count > 0)
        {
            KeyValuePair<string, Action<Result>> item = pending.Dequeue();
            string url = item.Key;
            Action<Result> done = item.Value;

            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                Logger.Warn("ImageDownloadQueue: bad url " + url);
                done(new Result(url, false, null));
                continue;
            }

            activeDownloads++;
            new HTTPRequest(uri, (HTTPRequest req, HTTPResponse resp) =>
            {
                // The slot is freed before done runs, so a download queued from inside that
                // callback can start right away.
                activeDownloads--;
                bool success = resp != null && resp.IsSuccess;
                if (!success)
                {
                    Logger.Warn("ImageDownloadQueue: failed " + url);
                }
                done(new Result(url, success, success ? resp.Data : null));
                startNext();
            }).Send();
        }
    }
}
