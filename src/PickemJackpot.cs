using UnityEngine;

/// <summary>
/// A jackpot meter of a pick'em board: one head lights up per matching pick, and the jackpot is
/// won when every head is lit.
/// </summary>
public class PickemJackpot : MonoBehaviour
{
    public GameObject[] heads;

    /// <summary>
    /// Hides every head.
    /// </summary>
    public void resetHeads()
    {
        if (heads == null)
        {
            return;
        }
        for (int i = 0; i < heads.Length; i++)
        {
            if (heads[i] != null)
            {
                heads[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// The first head not shown yet, or null when all are shown. The caller shows it.
    /// </summary>
    public GameObject getNextAvailableHead()
    {
        if (heads == null)
        {
            return null;
        }
        for (int i = 0; i < heads.Length; i++)
        {
            if (heads[i] != null && !heads[i].activeSelf)
            {
                return heads[i];
            }
        }
        return null;
    }

    /// <summary>
    /// True when the jackpot has heads and every one of them is shown.
    /// </summary>
    public bool allHeadsFilled()
    {
        return heads != null && heads.Length > 0 && getNextAvailableHead() == null;
    }
}
