/*
 * Runs a referral-code panel that switches among three views: entry, loader and results. Check
 * rejects an empty field locally; otherwise it starts a coroutine that asks the API for the user
 * owning the code and waits for the USER_FOR_REFERRAL_CODE event. A successful reply fills
 * ReferralFriend and remembers the code, Apply submits the remembered code and flags the user, and
 * Reset or re-enabling returns the panel to entry.
 */
using System.Collections;
using Pathfinding.Serialization.JsonFx;
using TMPro;
using UnityEngine;

public class ReferralCode : MonoBehaviour
{
    public GameObject CodeEntry; 
    public GameObject CodeResults;
    public GameObject CodeLoader;
    public TMP_InputField CodeField;
    public TMP_Text ErrorLabel;
    public FriendData ReferralFriend;

    /// <summary>
    /// Set only after a successful lookup; Apply does nothing while it is empty.
    /// </summary>
    public string ReferralCodeUsed = string.Empty;

    public void OnEnable()
    {
        CodeEntry.SetActive(true);
        CodeResults.SetActive(false);
        CodeLoader.SetActive(false);
        ErrorLabel.gameObject.SetActive(false);
    }

    public void Check()
    {
        // The loader is shown before validation; an empty field swaps straight back to entry with
        // an error.
        CodeEntry.SetActive(false);
        CodeLoader.SetActive(true);

        if (CodeField.text == string.Empty)
        {
            CodeEntry.SetActive(true);
            CodeLoader.SetActive(false);
            ErrorLabel.gameObject.SetActive(true);
            ErrorLabel.text = "Invalid Code!";
            return;
        }

        StartCoroutine(_check());
    }

    IEnumerator _check()
    {
        // The request is issued first, then the coroutine waits on Fire for that event's data.
        Singleton<ApplicationManager>.Instance.API.GETUSERFORREFERRALCODE(CodeField.text);
        var asyncreq = new SubscribeAsync(Constants.EVENT_TYPE.USER_FOR_REFERRAL_CODE);
        yield return asyncreq.Fire();

        var json = asyncreq.Data;
        // With null data the loader is hidden and the entry comes back so the user can retry.
        if (json != null)
        {
            // A reply with success false gets the same error text as an empty field.
            if (json["success"].AsBool == true)
            {
                var fi = new FriendInfo(json, true);
                ReferralFriend.SetDataWithGO(this, fi, 0, true);
                // The stored code is the field's text when the reply arrives, not when Check was
                // pressed.
                ReferralCodeUsed = CodeField.text;
                CodeResults.SetActive(true);
                CodeLoader.SetActive(false);
            }
            else
            {
                CodeEntry.SetActive(true);
                CodeLoader.SetActive(false);
                ErrorLabel.gameObject.SetActive(true);
                ErrorLabel.text = "Invalid Code!";
            }
        }
        else
        {
            CodeEntry.SetActive(true);
            CodeLoader.SetActive(false);
        }

        yield return null;
    }

    public void Apply()
    {
        if (ReferralCodeUsed != string.Empty)
        {
            Logger.Warn("Using referral code: " + ReferralCodeUsed);
            Singleton<ApplicationManager>.Instance.API.USEREFERRALCODE(ReferralCodeUsed);
            // The local flag is set right after the request is sent, without waiting for a reply.
            Singleton<ApplicationManager>.Instance.User.ReferralCodeUsed = true;
        }
    }

    public void Reset()
    {
        ReferralCodeUsed = string.Empty;
        CodeEntry.SetActive(true);
        CodeLoader.SetActive(false);
        CodeResults.SetActive(false);
        ErrorLabel.gameObject.SetActive(false);
    }
}
