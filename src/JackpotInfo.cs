using UnityEngine;
using TMPro;

/// <summary>
/// A jackpot meter of a pick'em board. A struct: the games fill their arrays element by element.
/// </summary>
public struct JackpotInfo
{
    public GameObject jackpotGO;
    public PickemJackpot pickemJackpotScript;
    public TMP_Text tmpt_jackpot_amt;
}
