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
    /// Play button. Basic users get the upgrade dialog; full users with spins left start the
    /// tournament machine through the LobbyItem beside this component.
    /// </summary>
    public void Play()
    {
        if (ApplicationManager.Instance.User.isBasicUser())
        {
            DialogManager.Instance.Show(DialogData.DIALOG.CASH_MACHINE_UPGRADE);
            return;
        }

        TournamentInfo info = ApplicationManager.Instance.User.Tournament != null ? ApplicationManager.Instance.User.Tournament.GetTournamentInfo(TournamentKey) : null;
        if (info != null && info.HasTokens() && Layout != null)
        {
            SessionInitializer.Instance.ShowLoader();
            // Service requests read the global key, so it is set before the machine starts.
            ApplicationManager.Instance.Globals.TournamentKey = TournamentKey;
            LobbyItem item = GetComponent<LobbyItem>();
            item.Model = Layout.LayoutItem;
            item.Machine = item.Model.Machine = info.Machine;
            item.Init();
            item.MachineInit();
            NavigationManager.Instance.StartMachineWithCustomModel(info.Machine, item);
        }
        else if (info != null && !info.HasTokens())
        {
            Logger.Warn("CashMachine not ready for play");
        }
        else
        {
            Logger.Warn("CashLobby.Play problem with ApplicationManager.Instance.User.Tournament");
        }
    }
}
