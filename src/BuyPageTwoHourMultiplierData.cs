
/*
 * Holds a multiplier purchase row's title text, price text and buy button references.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class BuyPageTwoHourMultiplierData : MonoBehaviour
{
	public TMP_Text Title;
	public Button BuyButton;
    public TMP_Text Price;
}
