/*
 * Captures the screen in three ways: Unity's ScreenCapture API, reading the frame buffer with
 * ReadPixels, or rendering every camera into a RenderTexture, each in a synchronous or a coroutine
 * form. SaveScreenshot picks the way by CaptureMethod and writes a PNG to the given path, the
 * synchronous forms going through GetScreenshot for the Texture2D. The coroutine forms wait for
 * end of frame so the frame is complete before it is read, then defer encoding and writing by one
 * more frame.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ScreenCaptureZALVITIA : Singleton<ScreenCaptureZALVITIA>
{
	/// <summary>
	/// Appended to each temp file name so captures in the same frame get distinct files, e.g.
	/// screenshotBuffer0.png then screenshotBuffer1.png.
	/// </summary>
	private static int tempFileCount = 0; // Multiple screenshots per frame can occur with certain capture methods, so need a buffer

	public void SaveScreenshot (CaptureMethod method, string filePath)
	{
		if (method == CaptureMethod.AppCapture_Async) // Pretty slow, no reason to use this
		{
			// Unity writes this file itself once the frame has rendered; nothing is read back
			// here.
			ScreenCapture.CaptureScreenshot (filePath);
		}
		else if (method == CaptureMethod.AppCapture_Sync)
		{
			byte[] bytes = GetScreenshot (CaptureMethod.AppCapture_Sync).EncodeToPNG ();
			File.WriteAllBytes(filePath, bytes);
		}
		else if (method == CaptureMethod.ReadPixels_Async)
		{
			StartCoroutine(SaveScreenshot_ReadPixelsAsynch(filePath));
		}
		else if (method == CaptureMethod.ReadPixels_Sync)
		{
			Texture2D screenShot = GetScreenshot (CaptureMethod.ReadPixels_Sync);
			byte[] bytes = screenShot.EncodeToPNG ();
			File.WriteAllBytes(filePath, bytes);
			// The texture from GetScreenshot is destroyed here once its PNG bytes exist.
			Destroy (screenShot);
		}
		else if (method == CaptureMethod.RenderToTex_Async)
		{
			StartCoroutine(SaveScreenshot_RenderToTexAsynch(filePath));
		}
		else if (method == CaptureMethod.RenderToTex_Sync)
		{
			byte[] bytes = GetScreenshot (CaptureMethod.RenderToTex_Sync).EncodeToPNG ();
			File.WriteAllBytes(filePath, bytes);
		}
	}

	IEnumerator SaveScreenshot_ReadPixelsAsynch (string filePath)
	{
		// ReadPixels copies from the active render target, so the wait ensures the frame is fully
		// drawn first.
		yield return new WaitForEndOfFrame ();

		Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		yield return 0;

		byte[] bytes = texture.EncodeToPNG();
		File.WriteAllBytes(filePath, bytes);

		Destroy (texture);
	}

	IEnumerator SaveScreenshot_RenderToTexAsynch (string filePath)
	{
		yield return new WaitForEndOfFrame ();

		// Render all cameras to a texture
		RenderTexture rt = new RenderTexture (Screen.width, Screen.height, 24);
		Texture2D screenShot = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
		// Every camera renders into the same RenderTexture in Camera.allCameras order, so later
		// cameras draw over earlier ones; each target is reset to null so the camera renders to
		// the screen again.
		foreach (Camera cam in Camera.allCameras) {
			cam.targetTexture = rt;
			cam.Render ();
			cam.targetTexture = null;
		}
		// ReadPixels reads from RenderTexture.active, so rt must be made active before the read
		// and cleared afterwards.
		RenderTexture.active = rt;
		screenShot.ReadPixels (new Rect (0, 0, Screen.width, Screen.height), 0, 0);
		Camera.main.targetTexture = null;
		RenderTexture.active = null;
		Destroy (rt);

		yield return 0;

		byte[] bytes = screenShot.EncodeToPNG();
		File.WriteAllBytes(filePath, bytes);
	}

	public Texture2D GetScreenshot (CaptureMethod method)
	{
		if (method == CaptureMethod.AppCapture_Sync)
		{
			// The temp path is built from the TEMP environment variable plus the counter.
			string tempFilePath = System.Environment.GetEnvironmentVariable ("TEMP") + "/screenshotBuffer" + tempFileCount + ".png";
			tempFileCount++;
			ScreenCapture.CaptureScreenshot(tempFilePath);
			WWW www = new WWW ("file://" + tempFilePath.Replace (Path.DirectorySeparatorChar.ToString (), "/"));
			Texture2D texture = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
			// This busy-waits, blocking the main thread until the file load finishes.
			while (!www.isDone) {}
			www.LoadImageIntoTexture (texture);
			// The temp file is deleted once its contents are in the texture.
			File.Delete (tempFilePath);
			return texture;
		}
		else if (method == CaptureMethod.ReadPixels_Sync)
		{
			Texture2D texture = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
			texture.ReadPixels (new Rect (0, 0, Screen.width, Screen.height), 0, 0);
			return texture;
		}
		else if (method == CaptureMethod.RenderToTex_Sync)
		{
			// Render all cameras to a texture
			RenderTexture rt = new RenderTexture (Screen.width, Screen.height, 24);
			Texture2D screenShot = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
			foreach (Camera cam in Camera.allCameras) {
				cam.targetTexture = rt;
				cam.Render ();
				cam.targetTexture = null;
			}
			RenderTexture.active = rt;
			screenShot.ReadPixels (new Rect (0, 0, Screen.width, Screen.height), 0, 0);
			Camera.main.targetTexture = null;
			RenderTexture.active = null;
			Destroy (rt);
			return screenShot;
		}

		// Reached for the async methods, which SaveScreenshot handles itself without calling this.
		return null;
	}
}
