using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The cash-machine row of the lobby: the tournament machine's art and a play button. The stats
/// and winners under it (TournamentStats, WinnerStats) read TournamentKey from here.
/// </summary>
public class CashLobby : MonoBehaviour
{
    public RawImage MachineImage;
    public GameObject Loading;

    [HideInInspector]
    public string TournamentKey = string.Empty;

    CashMachineLobbyLayout Layout;

    /// <summary>
    /// TournamentKey must be set first. The layout must be a CashMachineLobbyLayout; the art shows
    /// only once the user's tournament data knows the key.
    /// </summary>
    public IEnumerator CreateLobby(LobbyLayout layout)
    {
        Layout = (CashMachineLobbyLayout)layout;
        if (Loading)
        {
            Loading.SetActive(true);
        }

        // Lets the row finish its first frame before the art is fetched.
        yield return new WaitForEndOfFrame();

        TournamentInfo tInfo = ApplicationManager.Instance.User.Tournament != null ? ApplicationManager.Instance.User.Tournament.GetTournamentInfo(TournamentKey) : null;
        if (tInfo == null)
        {
            Logger.Warn("CashLobby.CreateLobby problem with ApplicationManager.Instance.User.Tournament");
            yield break;
        }

        // The layout's images sit in the tournament machine's folder.
        Layout.LayoutItem.Machine = tInfo.Machine;
        yield return StartCoroutine(Layout.LayoutItem.downloadImages((done, cached) =>
        {
            if (MachineImage && Layout.LayoutItem.GetTexture() != null)
            {
                MachineImage.texture = Layout.LayoutItem.GetTexture();
            }
            if (Loading)
            {
                Loading.SetActive(false);
            }
        }, tInfo.Machine));
    }

    /// <summary>
    /// Play button: the tournament machine's play (TournamentLobbyStats.Play) through the LobbyItem beside this
    /// component, with the row's own layout item as its model.
    /// </summary>
    public void Play()
    {
        TournamentLobbyStats.Play(TournamentKey, GetComponent<LobbyItem>(), () => Layout.LayoutItem);
    }
}
