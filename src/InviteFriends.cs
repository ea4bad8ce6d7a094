/*
 * Sends the player to the hearts screen through the bottom navigator.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InviteFriends : MonoBehaviour
{
    public void ShowInvite()
    {
        BottomNavigator.Instance.GoToHearts();
    }
}
