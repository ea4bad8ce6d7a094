/*
 * Builds the hearts section of the lobby inside the outer ScrollRect. It runs only when
 * PopulateViaEvent is invoked while the lobby is on the HEARTS section; the Populate override does
 * nothing. It clears the content and stacks three blocks: a mailbox row, a bonus-games row with
 * one tile per heart exchange, and a community hearts block. The mailbox rows are filled
 * afterwards by the PopulateSenders coroutine. State comes from the HeartData singleton, whose
 * IsLayoutComplete flag is false while the layout is built. Profile clicks in the mailbox go to
 * ShowFriendProfile, which finds the friend by walking up from the selected object.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using TMPro;
using System.Linq;
using System.Collections;
using CommonExtensions;

public class HeartLayoutCreator : LayoutCreator
{

    const string heartContentPath = "Parent/Games";
    const string heartTextPath = "Parent/Text";
    const string heartScrollRect = heartContentPath;
    const string heartYesterdayMarqueeScrollRect = "Yesterday/ScrollView";
    const string heartTodayMarqueeScrollRect = "Today/ScrollView";
    const string heartTodayMailboxScrollRect = "Mailbox/ScrollView";

    public GameObject HeartRowPrefab;
    public GameObject HeartGamesPrefab;
    public GameObject HeartMarqueeRowPrefab;
    public GameObject HeartLobbyFriendPrefab;
    public GameObject HeartMarqueeMailboxPrefab;
    public GameObject HeartMarqueeMailboxBasicUser;
    public GameObject HeartMarqueeMailboxEmpty;
    public GameObject CommunityHeartsPrefab;
    const string CurrentSendersScrollRect = "Today/ScrollView";
    const string PreviousSendersScrollRect = "Yesterday/ScrollView";

    /// <summary>
    /// Runs from a game tile's image-download callback. It restores the image's scale, assigns the
    /// downloaded texture at native size and shows it. With animate, it sets alpha to 0 and then
    /// fades to 1 over 0.35 seconds.
    /// </summary>
    void PostDownload(LobbyItem lb, HeartExchange item, GameObject gb, bool animate = true)
    {

        lb.Loading.SetActive(false);
        gb.GetComponent<RectTransform>().localScale = Vector3.one;
        gb.GetComponent<RawImage>().texture = item.Texture;
        gb.GetComponent<RawImage>().SetNativeSize();
        gb.GetComponent<RawImage>().enabled = true;
        if (animate)
        {
            GameEffects.changeAlpha(gb.GetComponent<RawImage>(), 0f);
            gb.GetComponent<RawImage>().DOFade(1f, .35f).SetEase(Ease.InFlash).Play();
        }
    }

    public override void Populate(LobbyLayout layout, float timeout)
    {

        // Do nothing
    }
    public void PopulateViaEvent(object sender = null, EventArgs ea = null)
    {
        // The flag is cleared before the section check, so an early return leaves IsLayoutComplete
        // false. StopAllCoroutines ends any earlier sender fill or image download started by this
        // component before the rebuild.
        Singleton<HeartData>.Instance.IsLayoutComplete = false;
        StopAllCoroutines();
        if (ParentCreator.CurrentSection != LobbyCreator.LOBBY_TYPE.HEARTS)
        {
            return;
        }
        ParentCreator.HideLobbyViews(LobbyCreator.LOBBY_TYPE.HEARTS);

        ScrollRect.gameObject.SetActive(true);

        ParentCreator.Clear(ScrollRect.content.transform);

        Logger.Info("Populating Heart:Inbox");

        // The marquee row's prefab children are removed so that it holds only the mailbox chosen
        // below.
        GameObject row = Instantiate(HeartMarqueeRowPrefab, Vector3.zero, Quaternion.identity);
        row.transform.DestoryAllChilds();
        row.transform.SetParent(ScrollRect.content.transform);
        row.transform.localScale = Vector3.one;
        row.transform.localPosition = Vector3.zero;
        GameObject inboxType = null;
        // Basic users always get the empty mailbox, even when they have senders. Other users get
        // the full mailbox only when today's and yesterday's sender lists hold at least one entry
        // between them.
        if (Singleton<ApplicationManager>.Instance.User.isBasicUser())
        {
            inboxType = HeartMarqueeMailboxEmpty;
        }
        else if (Singleton<HeartData>.Instance.CurrentSenders.Count + Singleton<HeartData>.Instance.PreviousSenders.Count > 0)
        {
            inboxType = HeartMarqueeMailboxPrefab;
        }
        else
        {
            inboxType = HeartMarqueeMailboxEmpty;
        }

        GameObject gb2 = Instantiate(inboxType, Vector3.zero, Quaternion.identity);
        gb2.transform.SetParent(row.transform);
        gb2.transform.localPosition = Vector3.zero;
        gb2.transform.localScale = Vector3.one;

        // The coroutine fills sender rows over later frames, while this method goes on building
        // the games row without waiting.
        StartCoroutine(PopulateSenders(gb2));
        Logger.Info("Populating Hearts: Games");

        List<HeartExchange> items = Singleton<HeartData>.Instance.GetAllExchanges();

        GameObject gb = Instantiate(HeartRowPrefab, Vector3.zero, Quaternion.identity);
        gb.transform.SetParent(ScrollRect.content.transform);
        gb.transform.localScale = Vector3.one;
        // The same path is used later by fixSwipePropagater; the ScrollRect found here has a
        // content transform that receives the game tiles.
        Transform holder = gb.transform.Find(heartScrollRect);
        holder = holder.GetComponent<ScrollRect>().content;
        
        if (holder)
        {
            holder.DestoryAllChilds();
            Transform heartText = gb.transform.Find(heartTextPath);
            if(heartText)
            {
                var heartTextReference = heartText.GetComponent<TMP_Text>();

                if(heartTextReference)
                {
                    heartTextReference.text = "BONUS GAMES";
                }
            }
            


            for (int i = 0; i < items.Count; i++)
            {
                HeartExchange item = items[i];

                GameObject gbi = Instantiate(HeartGamesPrefab, Vector3.zero, Quaternion.identity);
                gbi.transform.SetParent(holder);

                gbi.transform.localScale = Vector3.one;

                LobbyItem lb = gbi.GetComponent<LobbyItem>();

                Transform imageGB = gbi.transform.Find("Image");
                // The image stays hidden until its download completes, and PostDownload shows it
                // again.
                imageGB.GetComponent<RawImage>().enabled = false;
                imageGB.GetComponent<RawImage>().SetNativeSize();
                imageGB.GetComponent<RectTransform>().localScale = Vector3.one;
                lb.Loading.SetActive(false);
                lb.Exchange = item;
                // Because visibility is false, PostDownload shows these images at once without the
                // fade.
                bool visibility = false;
                // The callback that takes an argument applies the texture through PostDownload;
                // the parameterless one turns on the tile's Loading indicator.
                StartCoroutine(item.downloadImages(
                                                      (done) => { PostDownload(lb, item, imageGB.gameObject, visibility); },
                                                      () => { lb.Loading.SetActive(true); }
                                                 ));

                Transform costGB = gbi.transform.Find("Button/Text");
                Transform chestGB = gbi.transform.Find("Button");
                Transform comingSoonGB = gbi.transform.Find("ComingSoon");
                Transform lockedGB = gbi.transform.Find("Locked");
                Transform lockedGBTime = gbi.transform.Find("Locked/Text");
                // The cost button, lock and coming-soon overlays all start hidden, and at most one
                // is turned on below. If the wallet has no HEARTS entry, none of them is shown.
                chestGB.gameObject.SetActive(false);
                lockedGB.gameObject.SetActive(false);
                comingSoonGB.gameObject.SetActive(false);
                if (costGB)
                {

                    if (Singleton<ApplicationManager>.Instance.User.Wallet.ContainsKey(Constants.CURRENCY.HEARTS))
                    {
                        long lockedUntil = 0;
                        TimeSpan timeDifference = new System.TimeSpan(0);

                        Logger.Warn(string.Format("key: {0} unlocked: {1}", item.ExchangeKey, item.Unlocked));
                        // An exchange that is not unlocked only shows coming soon, with no cost
                        // and no cooldown check.
                        if (!item.Unlocked)
                        {
                            comingSoonGB.gameObject.SetActive(true);
                        }
                        else
                        {
                            // LockedExchangeStates maps an exchange key to the Unix time its
                            // cooldown ends. If that time is already past, the entry is dropped
                            // and the tile is treated as available: a lock that ended 60 seconds
                            // ago gives TotalSeconds -60, which makes lockedUntil 0.
                            if (Singleton<HeartData>.Instance.LockedExchangeStates.ContainsKey(item.ExchangeKey))
                            {
                                lockedUntil = Singleton<HeartData>.Instance.LockedExchangeStates[item.ExchangeKey];
                                timeDifference = lockedUntil.FromUnixTime() - Constants.GetWhiskyTime();
                                if (timeDifference.TotalSeconds < 0)
                                {
                                    lockedUntil = 0;
                                    Singleton<HeartData>.Instance.LockedExchangeStates.Remove(item.ExchangeKey);
                                }
                            }
                            Logger.Info("Populating Hearts LockedUntil " + lockedUntil.FromUnixTime().ToString());

                            if (lockedUntil == 0)
                            {


                                // The price shown on the button is the exchange's HEARTS input
                                // amount.
                                int cost = item.CurrencyInput[Constants.CURRENCY.HEARTS];

                                costGB.GetComponent<TMP_Text>().text = cost.ToString();
                                chestGB.gameObject.SetActive(true);

                                // Every Button under the tile is made clickable, not just the cost
                                // button.
                                Button[] buttons = gbi.GetComponentsInChildren<Button>();

                                for (int j = 0, size = buttons.Length; j < size; j++)
                                {
                                    buttons[j].interactable = true;
                                }
                            }
                            else
                            {//cooldown
                             //Start ticker
                                string lockedForHumans = string.Format("{0}:{1:D2}:{2}", timeDifference.Hours, timeDifference.Minutes, timeDifference.Seconds);                             
                                // With at least one hour left, the label shows hours and minutes,
                                // so 1h 5m 30s becomes "01:05". Otherwise it shows minutes and
                                // seconds, so 4m 7s becomes "04:07".
                                if (timeDifference.Hours > 0)
                                {
                                    lockedForHumans = string.Format("{0:D2}:{1:D2}", timeDifference.Hours, timeDifference.Minutes);
                                }
                                else
                                {
                                    lockedForHumans = string.Format("{0:D2}:{1:D2}", timeDifference.Minutes, timeDifference.Seconds);
                                }


                                lockedGBTime.GetComponent<TMP_Text>().text = lockedForHumans;
                                lockedGB.gameObject.SetActive(true);
                                // From here on, the LobbyItem ticker updates the cooldown display
                                // from lockedUntil.
                                gbi.GetComponent<LobbyItem>().StartHeartLockedTicker(lockedUntil);
                            }
                        }
                    }
                }
            }

            // Gives the games row's inner scroll view the outer ScrollRect as the parent of its
            // ScrollConflictManager and calls Setup.
            fixSwipePropagater(gb, heartScrollRect, ScrollRect);
        }
        Logger.Info("Populating Hearts: Community");
        // The community block is added even when the games holder was not found.
        GameObject communityHearts = Instantiate(CommunityHeartsPrefab, Vector3.zero, Quaternion.identity);
        communityHearts.transform.SetParent(ScrollRect.content.transform);
        communityHearts.transform.localScale = Vector3.one;

        // Each ScrollConflictManager in the community block gets the outer ScrollRect as its
        // parent. Unlike fixSwipePropagater, Setup is not called here.
        var scrollConflictManagers = communityHearts.GetComponentsInChildren<ScrollConflictManager>();
        foreach (ScrollConflictManager so in scrollConflictManagers)
        {
            so.ParentScrollRect = ScrollRect;
        }
        ParentCreator.SetSpacing(LobbyCreator.LOBBY_TYPE.HEARTS);
        ParentCreator.BottomNavigator.EnableButtons();
        // This is set once the synchronous build ends, while the mailbox coroutine may still be
        // adding rows.
        Singleton<HeartData>.Instance.IsLayoutComplete = true;
    }

    /// <summary>
    /// Index 0 holds today's senders and index 1 yesterday's; the index also picks the "Today" or
    /// "Yesterday" label. If both lists are empty, the coroutine stops before touching the mailbox.
    /// </summary>
    public IEnumerator PopulateSenders(GameObject gb)
    {
        string SRstring = heartTodayMailboxScrollRect;

        
        List<FriendInfo>[] SenderArray = new List<FriendInfo>[2];
        SenderArray[0] = Singleton<HeartData>.Instance.CurrentSenders;
        SenderArray[1] = Singleton<HeartData>.Instance.PreviousSenders;      
        if(Singleton<HeartData>.Instance.CurrentSenders.Count+ Singleton<HeartData>.Instance.PreviousSenders.Count <= 0)
        {
            yield break;
        }

        Transform TF = gb.transform.Find(SRstring);
       
        if (TF)
        {
           // The parent ScrollRect comes from LobbyCreator's HeartScrollRect, not from this
           // component's ScrollRect field.
           TF.GetComponent<ScrollConflictManager>().ParentScrollRect = Singleton<LobbyCreator>.Instance.HeartScrollRect.GetComponent<ScrollRect>();
           TF.GetComponent<ScrollConflictManager>().Setup();
            ScrollRect sr = TF.GetComponent<ScrollRect>();


            if (sr)
            {
                //Old friends remain in scrollRect resulted in increased height
                sr.content.transform.DestoryAllChilds();
            }

            for (int i = 0; i < SenderArray.Length; ++i)
            {
                foreach (var info in SenderArray[i])
                {

                    GameObject friend = Instantiate(HeartLobbyFriendPrefab, Vector3.zero, Quaternion.identity);

                    friend.transform.SetParent(sr.content.transform);
                    friend.transform.localScale = Vector3.one;
                    // The coroutine waits for the end of a frame once per friend before filling
                    // that row, so rows are filled one per frame.
                    yield return new WaitForEndOfFrame();
                    NotifFeedData feed = friend.GetComponent<NotifFeedData>();
                    feed.SetData(info, 0f);

                    feed.SetNotifData(NotifFeedData.FEED_TYPE.INCOMING_GIFT, i == 0 ? "Today" : "Yesterday");
                    Transform t = friend.transform.Find("FriendImage/PlayerProfile/Frame");
                    if (t)
                    {
                        // Existing listeners are removed so that a click on the frame only opens
                        // the profile.
                        t.GetComponent<Button>().onClick.RemoveAllListeners();
                        t.GetComponent<Button>().onClick.AddListener(() => ShowFriendProfile());
                    }



                }
            }

        }
    }

    /// <summary>
    /// This method gets no friend argument. It climbs three parents from the clicked object, from
    /// Frame through PlayerProfile and FriendImage to the row root set up in PopulateSenders, and
    /// reads FriendData there. The user id is pushed onto the profile stack before ShowProfile,
    /// which can then read it.
    /// </summary>
    public void ShowFriendProfile()
    {
        Transform t = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform.parent.parent.parent;
        FriendData data = t.GetComponent<FriendData>();
        if (data)
        {
            Logger.Info("Showing profile for " + data.Info.UserId);
            Singleton<NavigationManager>.Instance.UserData.ViewProfileUserIdStack.Push(data.Info.UserId);
            Singleton<NavigationManager>.Instance.ShowProfile(false, true);
        }
        else
        {
            Logger.Warn("FriendData component not found in " + t.name);
        }
    }
}
