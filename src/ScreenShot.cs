/*
 * Captures a screen area level with a RectTransform and writes it to a numbered PNG next to the
 * data folder. ShareToFB measures the area once, on its first call, then starts a coroutine that
 * reads those pixels after the frame has rendered.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class ScreenShot : MonoBehaviour
{
	
	
	/// <summary>
	/// Numbers the output files per instance, starting at 0: testscreen-0.png, testscreen-1.png and
	/// so on.
	/// </summary>
	int count;
	public RectTransform Object;


	
	public int Width;
    public int Height;
    public int X;
    public int Y;
    public int offset;

  
    /// <summary>
    /// Measurement happens only while this is true, so later calls reuse the first Width, Height, X
    /// and Y even if Object moves.
    /// </summary>
    bool alreadyset = true;
	

	void Start ()
    {
	}

	/// <summary>
	/// Size is the rect size times lossy scale, e.g. a 100x50 rect at scale 2 gives 200x100; y is
	/// flipped by subtracting from Screen.height.
	/// </summary>
	public static Rect RectTransformToScreenSpace(RectTransform transform)
    {
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        float x = transform.position.x + transform.anchoredPosition.x;
        float y = Screen.height - transform.position.y - transform.anchoredPosition.y;

        return new Rect(x, y, size.x, size.y);
    }


	public void ShareToFB()
	{
		Logger.Warn("Share to FB");

        if(Object && alreadyset) {
            Width = (int)Object.rect.width;
            Height = (int)Object.rect.height;

            Vector3 screenPos = Camera.main.WorldToScreenPoint(Object.position);

            X = 0;
            // Y is the bottom edge: centre y minus half the height, e.g. centre 600 and height 200
            // give 500; X is 0, so capture starts at the left edge.
            Y = (int)screenPos.y - (int)(Height / 2);

            alreadyset = false;
        }
        

        StartCoroutine(ScreenshotEncode());

    }
	
	IEnumerator ScreenshotEncode() {

		// wait for graphics to render

		yield return new WaitForEndOfFrame();
            if (Object == null)
            {
                //View is broken somehow
                yield break;
            }

        Texture2D texture = new Texture2D(Width, Height, TextureFormat.RGB24, false);
		// offset shifts the read area vertically from the measured Y.
		texture.ReadPixels(new Rect(X, Y + offset, Width, Height), 0, 0);
		texture.Apply();




        yield return 0;
		byte[] bytes = texture.EncodeToPNG();
        // The file goes one folder above Application.dataPath.
        var path = Application.dataPath + "/../testscreen-" + count + ".png";
        File.WriteAllBytes(path, bytes);
		count ++;

        Logger.Warn("took screenshot");

        Destroy(texture);
	}
	

}
