/*
 * Placeholder component that holds a start-date text field.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ComingSoon : MonoBehaviour
{
    public TMP_Text StartDate;

    void Start()
    {
    }

    public void ShowHelp()
    {
    }
}
