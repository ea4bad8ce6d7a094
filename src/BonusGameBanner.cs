/*
 * Shows a banner with a main line and an optional sub line.
 */
using UnityEngine;
using UnityEngine.UI;

public class BonusGameBanner : MonoBehaviour
{
    public Text MainText;
    public Text SubText;

    [HideInInspector]
    public SlotWinData BonusGameData { get; set; }

    // Use this for initialization
    void Start ()
    {
    }

    public void UpdateBanner (BaseGame bg, string text, string subtext = "")
    {
        // Only the exact empty string hides the sub line; null leaves it shown, and the text is
        // still assigned below.
        if(subtext == "")
            SubText.gameObject.SetActive(false);
        else
            SubText.gameObject.SetActive(true);

        MainText.text = text;
        SubText.text = subtext;
    }
}
