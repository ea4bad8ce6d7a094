/*
 * Keeps a set of lobby labels aligned to the device orientation. Whenever the rect transform's
 * size changes, portrait orientations left-align the labels and landscape orientations centre
 * them.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LobbyManager : MonoBehaviour {

    public Text[] TextsToAlign;

	public void Start () {
	}

    private void UpdateTexts(TextAnchor anchor)
    {
        for (int i = 0; i < this.TextsToAlign.Length; i++)
        {
            this.TextsToAlign[i].alignment = anchor;
        }
    }

    public void OnRectTransformDimensionsChange()
    {
        // Face-up, face-down and unknown orientations match no case and leave the alignment
        // unchanged.
        DeviceOrientation orientation = Input.deviceOrientation;
        switch (orientation)
        {
            case DeviceOrientation.Portrait:
            case DeviceOrientation.PortraitUpsideDown:
            {
                UpdateTexts(TextAnchor.MiddleLeft);        
                break;
            }
            case DeviceOrientation.LandscapeLeft:
            case DeviceOrientation.LandscapeRight:
            {
                UpdateTexts(TextAnchor.MiddleCenter);
                break;
            }
        }
    }

}
