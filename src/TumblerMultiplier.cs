/*
 * Shows a multiplier of 1 to 4 by toggling paired off and on graphics across numPanels panels and
 * briefly enlarging the lit one. Setting Multiplier stores the value and calls SetMultiplier,
 * which does all the visual work immediately.
 */
using UnityEngine;
using DG.Tweening;

public class TumblerMultiplier : MonoBehaviour
{
	private int multiplier = 1;

	public int Multiplier
	{
		get { return multiplier; }
		set
		{
			SetMultiplier(value);
		}
	}

	/// <summary>
	/// SetMultiplier indexes every X*_offs and X*_ons array up to this count, so each array needs
	/// at least this many assigned objects.
	/// </summary>
	private const int numPanels = 3;

	public GameObject topPanel;
	public GameObject leftPanel;
	public GameObject rightPanel;

	public GameObject[] X1_offs = new GameObject[numPanels];
	public GameObject[] X1_ons = new GameObject[numPanels];
	public GameObject[] X2_offs = new GameObject[numPanels];
	public GameObject[] X2_ons = new GameObject[numPanels];
	public GameObject[] X3_offs = new GameObject[numPanels];
	public GameObject[] X3_ons = new GameObject[numPanels];
	public GameObject[] X4_offs = new GameObject[numPanels];
	public GameObject[] X4_ons = new GameObject[numPanels];
	
	private void Start()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// For the chosen level the on object is shown and its off object hidden, and every other level
	/// gets the reverse, repeated on each panel.
	/// </summary>
	void SetMultiplier(int mult)
	{
		var seq = DOTween.Sequence();

		// Stored before the switch, so the getter returns even out-of-range values.
		multiplier = mult;

		switch (mult)
		{
			case 1:
				for (int i = 0; i < numPanels; ++i)
				{
					X1_offs[i].SetActive(false);
					X2_offs[i].SetActive(true);
					X3_offs[i].SetActive(true);
					X4_offs[i].SetActive(true);
					X1_ons[i].SetActive(true);
					X2_ons[i].SetActive(false);
					X3_ons[i].SetActive(false);
					X4_ons[i].SetActive(false);

					// Each tween scales up over 0.2 s from time 0, then back to 1 from 0.4 s, so
					// the enlarged size holds for 0.2 s; levels 1 and 2 peak at 1.5 and 2, levels
					// 3 and 4 at 5.
					seq.Insert(0f, X1_ons[i].transform.DOScale(1.5f, 0.2f));
					seq.Insert(0.4f, X1_ons[i].transform.DOScale(1f, 0.2f));
				}
				break;
			case 2:
				for (int i = 0; i < numPanels; ++i)
				{
					X1_offs[i].SetActive(true);
					X2_offs[i].SetActive(false);
					X3_offs[i].SetActive(true);
					X4_offs[i].SetActive(true);
					X1_ons[i].SetActive(false);
					X2_ons[i].SetActive(true);
					X3_ons[i].SetActive(false);
					X4_ons[i].SetActive(false);

					seq.Insert(0f, X2_ons[i].transform.DOScale(2f, 0.2f));
					seq.Insert(0.4f, X2_ons[i].transform.DOScale(1f, 0.2f));
				}
				break;
			case 3:
				for (int i = 0; i < numPanels; ++i)
				{
					X1_offs[i].SetActive(true);
					X2_offs[i].SetActive(true);
					X3_offs[i].SetActive(false);
					X4_offs[i].SetActive(true);
					X1_ons[i].SetActive(false);
					X2_ons[i].SetActive(false);
					X3_ons[i].SetActive(true);
					X4_ons[i].SetActive(false);

					seq.Insert(0f, X3_ons[i].transform.DOScale(5f, 0.2f));
					seq.Insert(0.4f, X3_ons[i].transform.DOScale(1f, 0.2f));
				}
				break;
			case 4:
				for (int i = 0; i < numPanels; ++i)
				{
					X1_offs[i].SetActive(true);
					X2_offs[i].SetActive(true);
					X3_offs[i].SetActive(true);
					X4_offs[i].SetActive(false);
					X1_ons[i].SetActive(false);
					X2_ons[i].SetActive(false);
					X3_ons[i].SetActive(false);
					X4_ons[i].SetActive(true);

					seq.Insert(0f, X4_ons[i].transform.DOScale(5f, 0.2f));
					seq.Insert(0.4f, X4_ons[i].transform.DOScale(1f, 0.2f));
				}
				break;
			// Any other value, such as 0 or 5, shows all off graphics with no animation.
			default:
				for (int i = 0; i < numPanels; ++i)
				{
					X1_offs[i].SetActive(true);
					X2_offs[i].SetActive(true);
					X3_offs[i].SetActive(true);
					X4_offs[i].SetActive(true);
					X1_ons[i].SetActive(false);
					X2_ons[i].SetActive(false);
					X3_ons[i].SetActive(false);
					X4_ons[i].SetActive(false);
				}
				break;
		}
	}
}
