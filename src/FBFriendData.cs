using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cell content for one invitable Facebook friend: name, photo and the invite check mark. The
/// Facebook counterpart of FriendData.
/// </summary>
public class FBFriendData : MonoBehaviour
{
    public TMP_Text Name;
    public RawImage ProfilePic;
    public GameObject CheckMark;
    public GameObject Sent;

    public FBFriendInfo Info;

    void OnDisable()
    {
        StopAllCoroutines();
    }

    public void SetData(FBFriendInfo info)
    {
        Info = info;
        Name.text = info.DisplayName;

        // A recycled cell drops the previous friend's photo before the new one arrives.
        StopAllCoroutines();
        if (Singleton<LobbyData>.Instance.DefaultAvatarTex)
        {
            ProfilePic.texture = Singleton<LobbyData>.Instance.DefaultAvatarTex;
        }
        if (!string.IsNullOrEmpty(info.Photo))
        {
            StartCoroutine(downloadPhoto(info));
        }
    }

    /// <summary>
    /// A friend already invited this session shows as sent instead of checked.
    /// </summary>
    public void SetCheckMark(FBFriendInfo info)
    {
        CheckMark.SetActive(info.isChecked && !info.RequestSentThisSession);
        Sent.SetActive(info.RequestSentThisSession);
    }

    /// <summary>
    /// Tap on the cell: checks or unchecks the friend for the next invite.
    /// </summary>
    public void ToggleCheck()
    {
        if (Info == null || Info.RequestSentThisSession)
            return;

        Info.isChecked = !Info.isChecked;
        SetCheckMark(Info);
    }

    IEnumerator downloadPhoto(FBFriendInfo info)
    {
        var wc = Singleton<ImageDownloadQueue>.Instance.Coroutine(info.Photo);
        yield return wc;
        // The cell may show another friend by now; only its own photo is applied.
        if (wc.Result != null && wc.Result.URL == Info.Photo && wc.Result.IsSuccess)
        {
            ProfilePic.texture = wc.Result.CreateTextureFromReceivedData();
        }
    }
}
