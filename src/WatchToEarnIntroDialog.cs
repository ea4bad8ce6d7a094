using AdColony;

/// <summary>
/// WATCH_TO_EARN_INTRO: its accept shows the ready AdColony ad of the watch-to-earn zone, or, with
/// none ready, opens WATCH_TO_EARN_NO_ADS.
/// </summary>
public class WatchToEarnIntroDialog : PlainDialog
{
    public override void Accept()
    {
        base.Accept();
        W2EData w2e = Singleton<ApplicationManager>.Instance.User.W2E;
        if (w2e.AdProviders.ContainsKey("adcolony") && AdColonyConfig.Instance.isAdAvailable(w2e.AdProviders["adcolony"].ZoneId))
        {
            Ads.ShowAd(AdColonyConfig.Instance.GetCurrentAd());
        }
        else
        {
            Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.WATCH_TO_EARN_NO_ADS);
        }
    }
}
