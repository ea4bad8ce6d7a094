/*
 * Swaps an Image's sprite, and its RectTransform position, size and scale, between inspector-set
 * portrait and landscape values according to the device orientation. Start assumes portrait and
 * shows the portrait sprite. After that, each time the RectTransform's dimensions change, the
 * current Input.deviceOrientation is compared with the last one seen. The layout is applied only
 * when the orientation differs. Unknown readings are ignored, and any exception is logged rather
 * than rethrown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[ExecuteInEditMode]
public class CanvasImageSwapper : MonoBehaviour
{
	private Image Image;
	public Sprite PotraitImage;
    public Sprite LandscapeImage;
    public Vector3 LandscapePosition;
    public Vector2 LandscapeSizeDelta;
    public Vector3 LandscapeLocalScale;

    public Vector3 PortraitPosition;
    public Vector2 PortraitSizeDelta;
    public Vector3 PortraitLocalScale;


    private RectTransform rectTransform;
	private DeviceOrientation deviceOrientation;

    // Use this for initialization
    void Start ()
	{	
		Image = gameObject.GetComponent<Image>();
		// Seeding portrait means a first portrait reading triggers no reapply; only a change away
		// from portrait does.
		deviceOrientation = DeviceOrientation.Portrait;
		Image.sprite = PotraitImage;
        rectTransform = gameObject.GetComponent<RectTransform>();

    }

    void OnRectTransformDimensionsChange()
    {
        // Fetched again so Image is set even if this callback fires before Start.
        Image = gameObject.GetComponent<Image>();
        try
        {
            DeviceOrientation dorigin = Input.deviceOrientation;
            if (dorigin != DeviceOrientation.Unknown) {
                if (deviceOrientation != Input.deviceOrientation)
                {
                    deviceOrientation = Input.deviceOrientation;
                    // Every other known orientation, including upside-down and face up or down,
                    // takes the portrait branch.
                    if (deviceOrientation == DeviceOrientation.LandscapeLeft || deviceOrientation == DeviceOrientation.LandscapeRight)
                    {
                        Image.sprite = LandscapeImage;
                        // RectTransform.position is a world-space position, not anchoredPosition.
                        rectTransform.position = LandscapePosition;
                        rectTransform.sizeDelta = LandscapeSizeDelta;
                        rectTransform.localScale = LandscapeLocalScale;

                    }
                    else // portrait
                    {
                        Image.sprite = PotraitImage;
                        Debug.Log("  CanvasImageSwapper Portrait pos=(" + PortraitPosition.x + "," + PortraitPosition.y + "," + PortraitPosition.z + ")");
                        rectTransform.position = PortraitPosition;
                        rectTransform.sizeDelta = PortraitSizeDelta;
                        rectTransform.localScale = PortraitLocalScale;

                    }
                }
            }
        } catch(Exception e )
        {
            Debug.Log(" CanvasImageSwapper.OnRectTransformDimensionsChange name=" + this.gameObject.name + " e=" + e);
        }
    }
}
