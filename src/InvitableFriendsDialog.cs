/*
 * Wraps a list of invitable Facebook friends held by a child FBInvitableFriendsSRIA component:
 * UpdateDialog does nothing, Accept just closes through the DialogManager, and send picks two
 * entries at random and passes their tokens to FB.AppRequest.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

public class InvitableFriendsDialog : GenericDialog
{
    public override void UpdateDialog(Dictionary<string, string> data = null)
    {


    }

    public override void Accept()
    {
        Close();
    }

    public override void Close()
    {
        Singleton<DialogManager>.Instance.CloseDialog(this);
    }

    /// <summary>
    /// Sends a friend request to 2 random invitable friends
    /// </summary>
    private void send()
    {
        // Two independent draws over the list's count choose the entries whose tokens become the
        // request's recipients.
        var data = this.gameObject.GetComponentInChildren<FBInvitableFriendsSRIA>().Data;
        var randomIndex1 = System.Convert.ToInt32(Common.GenerateRandom(Common.RANDOM_TYPE.NUMBER, 0, data.Count));
        var randomIndex2 = System.Convert.ToInt32(Common.GenerateRandom(Common.RANDOM_TYPE.NUMBER, 0, data.Count));

        FB.AppRequest(
         "test app request",
          new string[]
          {
                    data[randomIndex1].Token,
                    data[randomIndex2].Token
          },
          null,
          null,
          null,
          "test-data",
          "test-title",

            result =>
            {
                // The raw result of the request is only logged.
                Logger.Warn("AppRequest: " + result.RawResult);

            }
        );
    }


}
