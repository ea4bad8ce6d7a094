/*
 * Collects a bug report by closing the dialog, capturing a screenshot and sending the player's
 * description to the server. It then waits for a MOBILE_LOG_UPLOADS event whose payload carries
 * upload URLs for the screenshot and the log text. Each upload is an HTTP PUT through BestHTTP,
 * and its callback deletes the screenshot and frees memory whether it succeeded or not. The
 * screenshotFilename field is shared state: OpenRAB sets it, mobileLogUploads and Upload read it,
 * and _clearUpload empties it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using BestHTTP;

using CommonExtensions;
using Pathfinding.Serialization.JsonFx;

public class ReportABugDialog : GenericDialog
{
    public GameObject DescText;

    public  override void UpdateDialog(Dictionary<string, string> data)
    {
    }

    public override void Accept()
    {
        OpenRAB();
    }

    public override void Close()
    {
        Singleton<DialogManager>.Instance.CloseDialog(this);
    }

    /// <summary>
    /// Full path of the pending screenshot; it is empty before any capture and after _clearUpload
    /// deletes the file.
    /// </summary>
    String screenshotFilename = String.Empty;

    public void OpenRAB()
    {
        Close();

        // The capture call gets only the bare name, while the field keeps the path joined with
        // persistentDataPath, which Upload and _clearUpload test with File.Exists.
        string filename = "Confetti_Casino_Screenshot_" + DateTime.Now.ToUnixTime();
        screenshotFilename = Application.persistentDataPath + "/" + filename;
        ScreenCapture.CaptureScreenshot(filename);

        TMP_Text descText = DescText.GetComponent<TMP_Text>();
        Singleton<ApplicationManager>.Instance.API.MOBILELOG(descText.text);
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.MOBILE_LOG_UPLOADS, mobileLogUploads, "OpenRAB");
    }

    private void mobileLogUploads(object sender, EventArgs i)
    {
        // Unsubscribing first makes this handler run once per report.
        Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.MOBILE_LOG_UPLOADS, mobileLogUploads, "mobileLogUploads");
        var data = ((EventQueueArgs)i).Item.data;
               
        // upload photo
        string upload_url = data["upload_urls"]["photo.png"].sanitizeJSON();
        // An empty screenshotFilename means no capture is waiting, so no photo PUT is sent.
        if(!String.IsNullOrEmpty(upload_url) && !String.IsNullOrEmpty(screenshotFilename))
            Upload(upload_url, screenshotFilename);
        
        // upload logs
        string upload_url_log = data["upload_urls"]["log.txt"].sanitizeJSON();
        if(!String.IsNullOrEmpty(upload_url_log))
            Upload(upload_url_log, data: Logger.GetAllLogs(), successCallback: 
                    () =>   {
                                var t = new Dictionary<string, string> { { "title", "Bug Report Submitted! Thank you for making the game better." } };
                                Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, t);
                            }
                  );
    }

    void _clearUpload()
    {
        // clear memory
        Resources.UnloadUnusedAssets();

        // Delete screenshot after we upload
        if (File.Exists(screenshotFilename))
        {
            Logger.Info("Deleting " + screenshotFilename);
            File.Delete(screenshotFilename);
            screenshotFilename = String.Empty;
        }

        GC.Collect();
    }
    
    public void Upload(String URL, String filename = null, String data = null, Action successCallback = null)
    {
        // Without data the file must exist on disk, and a null filename also returns here; when
        // data is given, the filename is not checked.
        if (data == null && !File.Exists(filename))
        {
            Logger.Warn("Photo filename doesnt exist");
            return;
        }
        
        Uri email_uri = new Uri(URL);        
        HTTPRequest request = new HTTPRequest(email_uri, HTTPMethods.Put, (req, resp) =>
        {
            if (resp.IsSuccess)
            {
                Logger.Info("Bug Report sent to " + URL);
                _clearUpload();
                if (successCallback != null)
                    successCallback();
            }
            else
            {
                Logger.Warn("Failed Uploading bug report");
                Logger.Warn(resp.StatusCode.ToString());
                Logger.Warn(resp.DataAsText);
                _clearUpload();
            }

            // Only the log upload passes data, so BUG_REPORT_UPLOADED is enqueued once per report
            // when that request finishes, whether or not it succeeded.
            if(data != null)
            {
                Event evt = new Event(this, Constants.EVENT_TYPE.BUG_REPORT_UPLOADED, "");
                Singleton<ApplicationManager>.Instance.EvtQueue.Enqueue(evt);
            }

        });

        request.OnUploadProgress += (request2, uploaded, length) =>
        {
        };

        // Log Data
        if (!String.IsNullOrEmpty(data))
        {
            Logger.Info("Data Length: " + data.Length.ToString());
            // Encoding.ASCII turns any non-ASCII character in the logs into '?'.
            request.RawData = System.Text.Encoding.ASCII.GetBytes(data);
            request.AddHeader("Content-Type", "text/plain");
        }

        // Image data
        if (!String.IsNullOrEmpty(filename))
        {
            Logger.Info("FileName: " + filename);
            request.RawData = File.ReadAllBytes(filename);
            request.AddHeader("Content-Type", "image/png");
        }

        request.AddHeader("Content-Length", request.RawData.Length.ToString());
        request.Send();
    }
}
