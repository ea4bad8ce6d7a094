// Stand-in for Android Goodies (DeadMosquito.AndroidGoodies): plain stand-in, no device; share prints, dialogs choose nothing, pickers answer cancelled unless a test queues a choice or an image.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeadMosquito.AndroidGoodies
{
    public enum ImageResultSize
    {
        Original,
        Max4096,
        Max2048,
        Max1024,
        Max512,
        Max256
    }

    public class ImagePickResult
    {
        readonly byte[] data;

        internal ImagePickResult(byte[] data)
        {
            this.data = data;
        }

        public Texture2D LoadTexture2D()
        {
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(data);
            return tex;
        }

        // No thumbnails are made here: the thumbnail is the picture itself.
        public Texture2D LoadSmallThumbnailTexture2D()
        {
            return LoadTexture2D();
        }
    }

    // Shared by the gallery and the camera: an image a test queued, else a cancel.
    internal static class StandInImages
    {
        public static void Answer(Queue<byte[]> queue, string source, Action<ImagePickResult> onSuccess, Action<string> onError)
        {
            if (queue.Count > 0)
            {
                byte[] data = queue.Dequeue();
                ImagePickResult result = new ImagePickResult(data);
                if (onSuccess != null)
                    EngineLoop.Post(() => onSuccess(result));
            }
            else if (onError != null)
            {
                EngineLoop.Post(() => onError(source + " cancelled"));
            }
        }
    }

    public static class AGGallery
    {
        static readonly Queue<byte[]> next = new Queue<byte[]>();

        /// <summary>Tests: the next pick answers with this image (PNG or JPEG bytes).</summary>
        public static void StandInNextImage(byte[] imageBytes)
        {
            next.Enqueue(imageBytes);
        }

        public static void PickImageFromGallery(Action<ImagePickResult> onSuccess, Action<string> onError, ImageResultSize maxSize = ImageResultSize.Original, bool shouldGenerateThumbnails = true)
        {
            StandInImages.Answer(next, "gallery", onSuccess, onError);
        }
    }

    public static class AGCamera
    {
        // No camera: a photo is always cancelled.
        public static void TakePhoto(Action<ImagePickResult> onSuccess, Action<string> onError, ImageResultSize maxSize = ImageResultSize.Original, bool shouldGenerateThumbnails = true)
        {
            StandInImages.Answer(new Queue<byte[]>(), "camera", onSuccess, onError);
        }
    }

    public static class AGShare
    {
        public static void ShareText(string subject, string body, bool withChooser = true, string chooserTitle = "Share via...")
        {
            Debug.Log("AGShare " + subject + ": " + body);
        }
    }

    public static class AGAlertDialog
    {
        static readonly Queue<int> nextChoices = new Queue<int>();

        /// <summary>Tests: the next single-choice dialog picks this item and presses the positive button.</summary>
        public static void StandInNextChoice(int itemIndex)
        {
            nextChoices.Enqueue(itemIndex);
        }

        // With no queued choice nobody answers the dialog, so no callback runs.
        public static void ShowSingleItemChoiceDialog(string title, string[] items, int checkedItemIndex, Action<int> onItemClicked, string positiveButtonText, Action onPositiveButtonClick)
        {
            if (nextChoices.Count == 0)
                return;
            int choice = nextChoices.Dequeue();
            EngineLoop.Post(() =>
            {
                if (onItemClicked != null)
                    onItemClicked(choice);
                if (onPositiveButtonClick != null)
                    onPositiveButtonClick();
            });
        }
    }

    public class PermissionRequestResult
    {
        public AGPermissions.PermissionStatus Status { get; private set; }

        internal PermissionRequestResult(AGPermissions.PermissionStatus status)
        {
            Status = status;
        }
    }

    public static class AGPermissions
    {
        public enum PermissionStatus
        {
            Allowed,
            Denied,
            DeniedAndCheckedDoNotAskAgain
        }

        public static bool IsPermissionGranted(string permission)
        {
            return true;
        }

        public static void RequestPermissions(string[] permissions, Action<PermissionRequestResult[]> onRequestPermissionsResults)
        {
            PermissionRequestResult[] results = new PermissionRequestResult[permissions.Length];
            for (int i = 0; i < permissions.Length; i++)
                results[i] = new PermissionRequestResult(PermissionStatus.Allowed);
            if (onRequestPermissionsResults != null)
                EngineLoop.Post(() => onRequestPermissionsResults(results));
        }
    }

    public static class AGDeviceInfo
    {
        public static string GetAndroidId()
        {
            return "standin-android-id";
        }
    }
}
