// The scene parts of the quests, cash tournaments, leaderboards and recent winners, in their plainest form: the Quests
// and Tournament tabs of the lobby, the recent-winners row and its items, the dialogs these jobs open (as prefabs
// under Resources "Dialogs/<DIALOG>", which DialogManager makes them from), and the machine scene's quest bar and
// tournament canvas.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public static partial class Scenes
{
    /// <summary>Lobby hook: the Quests and Tournament tabs and the recent-winners row of the lobby creator.</summary>
    public static void LobbyQuests(LobbyCreator lobby)
    {
        // The quest, tournament and recent-winner prefabs are registered first, so the
        // Resources.Load calls on "host/..." paths below can find their builders.
        RegisterQuestPrefabs();

        // NavigationManager.StartMachineWithNavModel (a quest task's play) carries the machine on a LobbyItem and a
        // RawImage of the navigation object itself.
        GameObject nav = GameObject.Find("LoadingCanvas/Root/Navigation");
        // LoadingCanvas carries DontDestroyOnLoadComponent, so this navigation object outlives
        // scene changes; the null check keeps a later lobby build from adding a second LobbyItem
        // and RawImage to it.
        if (nav != null && nav.GetComponent<LobbyItem>() == null)
        {
            // The RawImage goes on before the LobbyItem, so the object holds both the machine item
            // and its image when StartMachineWithNavModel uses it.
            nav.AddComponent<RawImage>();
            LobbyItemParts(nav.AddComponent<LobbyItem>());
        }

        // Tabs other than the lobby are hidden until their tab button shows them (and their components start then).
        GameObject quests = lobby.QuestsScrollRect.gameObject;
        // The tab object is deactivated before QuestLobby is added, so Unity delays that
        // component's Awake until the tab is shown, by which time LayoutScrollRect and
        // LayoutPrefabs below are already set.
        quests.SetActive(false);
        var questLobby = quests.AddComponent<QuestLobby>();
        questLobby.LayoutScrollRect = lobby.QuestsScrollRect;
        // There is one card prefab per layout type (daily quest, help, gift exchange), each a
        // builder registered in RegisterQuestPrefabs.
        questLobby.LayoutPrefabs = new[]
        {
            new QuestLayoutPrefab { Type = QuestLayout.LAYOUT_TYPE.DAILY_QUEST, LayoutPrefab = Resources.Load<GameObject>("host/QuestCard") },
            new QuestLayoutPrefab { Type = QuestLayout.LAYOUT_TYPE.QUEST_HELP, LayoutPrefab = Resources.Load<GameObject>("host/QuestHelpCard") },
            new QuestLayoutPrefab { Type = QuestLayout.LAYOUT_TYPE.GIFT_EXCHANGE, LayoutPrefab = Resources.Load<GameObject>("host/QuestExchangeCard") },
        };

        GameObject tournament = lobby.TournamentScrollRect.gameObject;
        // This works the same way as the quests tab: the object is hidden first, so
        // TournamentLobby wakes only after its CongratsPrefab is assigned.
        tournament.SetActive(false);
        tournament.AddComponent<TournamentLobby>().CongratsPrefab = Resources.Load<GameObject>("host/TournamentCongrats");
        // TournamentLayoutCreator sits on the lobby creator's own object and is not added here;
        // the builder only fills in its scroll rect and card prefabs.
        var tlc = lobby.GetComponent<TournamentLayoutCreator>();
        tlc.ScrollRect = lobby.TournamentScrollRect;
        tlc.CurrentTournamentPrefab = Resources.Load<GameObject>("host/TournamentCard");
        // The current and next tournaments share one card prefab, "host/TournamentCard".
        tlc.NextTournamentPrefab = Resources.Load<GameObject>("host/TournamentCard");
        tlc.TournamentHowToPlayPrefab = Resources.Load<GameObject>("host/TournamentHowTo");
        tlc.TournamentHistoryPrefab = Resources.Load<GameObject>("host/TournamentHistoryCard");

        var rwlc = lobby.GetComponent<RecentWinnerLayoutCreator>();
        // The recent-winners row goes into the main lobby scroll rect, not into either hidden tab,
        // so it is visible as soon as the lobby is.
        rwlc.ScrollRect = lobby.LobbyScrollRect;
        rwlc.RecentWinnerRowPrefab = Resources.Load<GameObject>("host/RecentWinnerRow");
        rwlc.RecentWinner = Resources.Load<GameObject>("host/RecentWinnerItem");
        lobby.GetComponent<CashMachineLayoutCreator>().CashMachinePrefab = Resources.Load<GameObject>("host/CashMachineRow");
    }

    /// <summary>Machine hook: the quest bar that slides in after spins; in a tournament machine, the tournament canvas.</summary>
    public static void MachineQuests(GameObject machineCanvas)
    {
        // User.Tournament may be null, so the tournament canvas is built only when it exists and
        // reports a tournament machine.
        TournamentData tournaments = ApplicationManager.Instance.User.Tournament;
        if (tournaments != null && tournaments.isTournamentMachine())
        {
            CashMachineCanvas();
        }
        // The bar stays inactive while its notification parts are built, and is only switched on
        // at the end, once NotificationBar has its NotificationGO.
        GameObject bar = Make(machineCanvas, "QuestBar");
        bar.SetActive(false);
        GameObject notification = Make(bar, "Notification", typeof(RectTransform), typeof(NotificationPrefab));
        var prefab = notification.GetComponent<NotificationPrefab>();
        // ShowQuestButton is a placeholder the serializer already made for that field, and this
        // gives it a "QUEST" text child.
        TextLabel(prefab.ShowQuestButton.gameObject, "Label", "QUEST");
        // Three task slots ("Task0" to "Task2") are made, each holding an icon image and a
        // progress image; the three particle effects and three Y values below match them index for
        // index.
        prefab.Tasks = Enumerable.Range(0, 3).Select(i =>
        {
            GameObject slot = Make(notification, "Task" + i);
            return new TaskNotification
            {
                TaskIcon = Make(slot, "Icon", typeof(Image)).GetComponent<Image>(),
                TaskProgressBar = Make(slot, "Progress", typeof(Image)).GetComponent<Image>(),
            };
        }).ToArray();
        // Every QuestTask.TASK_TYPE gets an entry, so a lookup by task type always finds a sprite;
        // each sprite is a blank 2x2 texture cut at its full 2x2 rect.
        prefab.Icons = Enum.GetValues(typeof(QuestTask.TASK_TYPE)).Cast<QuestTask.TASK_TYPE>()
            .Select(t => new TaskIcons { Type = t, TaskSprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero) }).ToArray();
        prefab.NotifTaskParticleEffect = Enumerable.Range(0, 3)
            .Select(i => Make(notification, "TaskEffect" + i, typeof(ParticleSystem)).GetComponent<ParticleSystem>()).ToArray();
        // This holds one value per task slot, index 0 to 2, in the same order as Tasks and
        // NotifTaskParticleEffect.
        prefab.NotifTaskY = new[] { 400f, 250f, 100f };
        prefab.TaskCompleteBubble = Resources.Load<GameObject>("host/TaskCompleteBubble");
        var notificationBar = bar.AddComponent<NotificationBar>();
        notificationBar.NotificationGO = notification;
        // Turning the bar on here is what wakes NotificationBar and NotificationPrefab, now that
        // every field they read is set.
        bar.SetActive(true);
    }

    /// <summary>
    /// "Cash Machine Canvas": the tournament machine's own parts: the live leaderboard, the tournament spin button,
    /// the score and spins-left counters and the rank-up animation (CashMachine finds the canvas by name and the slot by SlotsBaseGame).
    /// </summary>
    static void CashMachineCanvas()
    {
        // The canvas is made at the root, not under machineCanvas, and is kept inactive until the
        // end so CashMachine wakes with its fields set.
        GameObject canvas = Make(null, "Cash Machine Canvas", typeof(Canvas), typeof(CanvasScaler));
        canvas.SetActive(false);
        var cash = canvas.AddComponent<CashMachine>();
        // The machine scene must already hold an object named "SlotsBaseGame"; otherwise Find
        // returns null and GetComponent throws.
        cash.BaseGame = GameObject.Find("SlotsBaseGame").GetComponent<BaseGame>();
        // The placeholder scroll view is destroyed immediately rather than at the end of the
        // frame, so it is already gone before the new leaderboard list takes its field.
        UnityEngine.Object.DestroyImmediate(cash.ScrollView.gameObject);
        // dialog is false here, so the in-machine leaderboard does not fetch friends and does wait
        // for a spin, unlike the leaderboard dialog's list.
        cash.ScrollView = LeaderboardList(canvas, "Leaderboard", false).GetComponent<ScrollRect>();
        // With PlayOnEnable off, activating the rank-up object alone does not start its tween.
        cash.RankUpAnimation.AddComponent<TweenAnimation>().PlayOnEnable = false;
        TextLabel(cash.RankUpAnimation, "Label", "RANK UP!");
        cash.RankUpAnimation.SetActive(false);
        // The tournament machine's own payline text (CashMachine hands it to the slot in place of the machine canvas's).
        Label(cash.paylineText);
        GameObject spin = Make(canvas, "TournamentSpinButton", typeof(Button));
        // IsTournamentSpin marks this spin button as the tournament one, separate from the slot's
        // own spin button.
        spin.AddComponent<SpinButton>().IsTournamentSpin = true;
        // The score gained in this machine and the spins left.
        var stats = Make(canvas, "TournamentStats").AddComponent<TournamentStatsTracker>();
        // Both counters are switched on: the score gained in this machine and the spins left.
        stats.trackScore = stats.trackSpinsLeft = true;
        canvas.SetActive(true);
    }

    /// <summary>A LobbyItem's download meter as a machine tile's prefab holds it.</summary>
    static void LobbyItemParts(LobbyItem item)
    {
        // The download meter gets an Image to draw, and a PulseColors that starts disabled.
        item.progressMeter.AddComponent<Image>();
        item.progressMeter.AddComponent<PulseColors>().enabled = false;
    }

    /// <summary>
    /// This makes a named child holding a T and returns that component; it is used where a builder
    /// needs the component rather than the object.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        return Make(parent, name, typeof(T)).GetComponent<T>();
    }

    /// <summary>
    /// Only the builder is registered under path; nothing is built here, and build runs later when
    /// the path is loaded.
    /// </summary>
    static void Prefab(string path, Func<GameObject> build)
    {
        EngineLoop.RegisterResource(path, build);
    }

    /// <summary>A dialog prefab: built inactive (DialogManager wakes it once it is under the dialog canvas).</summary>
    static void DialogPrefab<T>(DialogData.DIALOG d, Action<GameObject, T> build, params Type[] components) where T : GenericDialog
    {
        // The path is "Dialogs/" plus the enum name, so DIALOG.QUEST_TASK registers as
        // "Dialogs/QUEST_TASK".
        Prefab("Dialogs/" + d, () =>
        {
            var go = new GameObject(d.ToString());
            // The object is deactivated before T is added, so the dialog's Awake waits until
            // DialogManager activates it under the dialog canvas.
            go.SetActive(false);
            T dialog = go.AddComponent<T>();
            // The extra components are added before build runs, so build can fetch them with
            // GetComponent, as the recent-winner dialog does with FriendData.
            foreach (Type c in components)
            {
                go.AddComponent(c);
            }
            build(go, dialog);
            return go;
        });
    }

    static void RegisterQuestPrefabs()
    {
        // A quest card of the Quests tab: the active quest (title, countdown, ticket reward, progress) or the coming one.
        Prefab("host/QuestCard", () =>
        {
            GameObject go = Make(null, "QuestCard", typeof(RectTransform), typeof(QuestLayoutView));
            var view = go.GetComponent<QuestLayoutView>();
            // Under moves the serializer's placeholder parts into their sections, so hiding a
            // section hides its title, timer, reward and progress together.
            Under(view.ActiveSection, view.ActiveTitle, view.ActiveTimer, view.Reward, view.Progress);
            Under(view.ComingSoonSection, view.ComingSoonTitle, view.ComingSoonTimer);
            view.ComingSoonTitle.text = "DAILY QUEST";
            // Both sections start hidden, so neither the active quest nor the coming one shows
            // until something activates it.
            view.ActiveSection.SetActive(false);
            view.ComingSoonSection.SetActive(false);
            TextLabel(view.Button.gameObject, "Label", "VIEW");
            return go;
        });
        Prefab("host/QuestHelpCard", () =>
        {
            GameObject go = Make(null, "QuestHelpCard", typeof(RectTransform));
            // Child returns the Button, whose object then gets the "HOW QUESTS WORK" text.
            TextLabel(Child<Button>(go, "Button").gameObject, "Label", "HOW QUESTS WORK");
            return go;
        });
        Prefab("host/QuestExchangeCard", () =>
        {
            GameObject go = Make(null, "QuestExchangeCard", typeof(RectTransform));
            TextLabel(go, "Title", "CANDY MACHINE");
            return go;
        });
        // One task row of the quest dialog.
        Prefab("host/QuestTaskRow", () =>
        {
            GameObject go = Make(null, "QuestTaskRow", typeof(RectTransform), typeof(QuestItemView));
            var row = go.GetComponent<QuestItemView>();
            // Progress is moved under a new "ProgressGroup" child of the row.
            Under(Make(go, "ProgressGroup"), row.Progress);
            TextLabel(row.TaskComplete.gameObject, "Label", "DONE");
            // The "DONE" mark and the play button both start hidden, each with its text already in
            // place.
            row.TaskComplete.gameObject.SetActive(false);
            TextLabel(row.PlayButton.gameObject, "Label", "PLAY");
            row.PlayButton.gameObject.SetActive(false);
            return go;
        });
        Prefab("host/TaskCompleteBubble", () =>
        {
            GameObject go = Make(null, "TaskCompleteBubble", typeof(RectTransform));
            TextLabel(go, "Label", "TASK COMPLETE");
            return go;
        });

        // The quest dialog also carries a LobbySpecialItem, added by DialogPrefab before this
        // builder runs.
        DialogPrefab<QuestTasksDialog>(DialogData.DIALOG.QUEST_TASK, (go, d) =>
        {
            Under(Make(go, "Countdown"), d.CountdownTimer);
            TextLabel(d.Collect.gameObject, "Label", "COLLECT");
            // The row prefab is loaded when the dialog is built, and every task type maps to that
            // same row.
            var row = Resources.Load<GameObject>("host/QuestTaskRow");
            d.QuestPrefabs = Enum.GetValues(typeof(QuestTask.TASK_TYPE)).Cast<QuestTask.TASK_TYPE>()
                .Select(t => new QuestPrefab { Quest = t, Prefab = row }).ToArray();
        }, typeof(LobbySpecialItem));
        DialogPrefab<QuestCompleteDialog>(DialogData.DIALOG.QUEST_COMPLETE, (go, d) =>
        {
            d.tweenAnimation = go.AddComponent<TweenAnimation>();
            // Without this, enabling the dialog would not matter, as the tween will not start on
            // enable by itself.
            d.tweenAnimation.PlayOnEnable = false;
        }, typeof(LobbySpecialItem));
        DialogPrefab<QuestTooManyTicketsDialog>(DialogData.DIALOG.QUEST_TOO_MANY_TICKETS, (go, d) =>
        {
            TextLabel(go, "Title", "Your candy jar is almost full! Use your tickets in the candy machine.");
        }, typeof(LobbySpecialItem));
        // One RegisterQuestPrefabs call therefore registers the quest, tournament and
        // recent-winner prefabs together.
        RegisterTournamentPrefabs();
        RegisterRecentWinnerPrefabs();
    }

    /// <summary>A leaderboard row: rank, name, score (and date), and the background the views holder looks for.</summary>
    static GameObject LeaderboardRow(string name, string label)
    {
        GameObject go = Make(null, name, typeof(RectTransform), typeof(LeaderboardData), typeof(ScrollConflictManager));
        // Each row is 1000 by 100, so the leaderboard viewport of 1000 by 500 shows five rows at a
        // time.
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(1000, 100);
        var ld = go.GetComponent<LeaderboardData>();
        FriendParts(ld);
        // The "Background" image child is made even when it is not referenced here, because the
        // views holder looks for it by name.
        Child<Image>(go, "Background");
        // A null label makes a plain row, as with the leaderboard row and the three winner rows of
        // the cash machine row.
        if (label != null)
        {
            TextLabel(go, "Label", label);
        }
        return go;
    }

    /// <summary>A leaderboard list: the scroll view with its LeaderboardSRIA, tabs and row prefab.</summary>
    static LeaderboardSRIA LeaderboardList(GameObject parent, string name, bool dialog)
    {
        ScrollRect scroll = ScrollView(parent, name);
        scroll.viewport.sizeDelta = new Vector2(1000, 500);
        scroll.gameObject.AddComponent<LayoutElement>();
        var sria = scroll.gameObject.AddComponent<LeaderboardSRIA>();
        // The item prefab is the registered "host/LeaderboardRow" builder, taken as its
        // RectTransform.
        sria.Parameters.itemPrefab = Resources.Load<GameObject>("host/LeaderboardRow").GetComponent<RectTransform>();
        sria.Parameters.DefaultSource = LeaderboardParams.SOURCE.GLOBAL;
        // dialog is true only for the leaderboard dialog's list, where friends are fetched and no
        // spin is awaited; for the machine canvas, it is false.
        sria.FetchFriends = dialog;
        sria.DontWaitForSpin = dialog;
        TextLabel(sria.SelfTab, "Label", "ME");
        TextLabel(sria.GlobalTab, "Label", "TOP");
        TextLabel(sria.FriendsTab, "Label", "FRIENDS");
        // Only the TOP tab stays visible, matching the GLOBAL default source, while the ME and
        // FRIENDS tabs and the loader start hidden.
        sria.SelfTab.SetActive(false);
        sria.FriendsTab.SetActive(false);
        sria.Loader.SetActive(false);
        return sria;
    }

    static void RegisterTournamentPrefabs()
    {
        // These three row prefabs differ only in object name and label: none for a plain row,
        // "WINNER" or "RESULT" for history rows.
        Prefab("host/LeaderboardRow", () => LeaderboardRow("LeaderboardRow", null));
        Prefab("host/TournamentWinnerRow", () => LeaderboardRow("TournamentWinnerRow", "WINNER"));
        Prefab("host/TournamentLoserRow", () => LeaderboardRow("TournamentLoserRow", "RESULT"));
        Prefab("host/TournamentHowTo", () =>
        {
            GameObject go = Make(null, "TournamentHowTo", typeof(RectTransform), typeof(ScrollConflictManager));
            TextLabel(go, "Title", "CASH TOURNAMENTS: spin the tournament machine for points, top players win!");
            return go;
        });
        // The current tournament's card: the player's rank and score, spins left, time left, and play; a basic user
        // sees the upgrade card instead.
        Prefab("host/TournamentCard", () =>
        {
            GameObject go = Make(null, "TournamentCard", typeof(RectTransform), typeof(ScrollConflictManager),
                typeof(TournamentLobbyStats), typeof(LeaderboardData), typeof(LobbyItem), typeof(RawImage));
            var stats = go.GetComponent<TournamentLobbyStats>();
            LobbyItemParts(go.GetComponent<LobbyItem>());
            FriendParts(go.GetComponent<LeaderboardData>());
            Under(stats.FullUserRoot, stats.Spins, stats.TimeLeft);
            // Six state parts are moved under FullUserRoot and hidden there, so each shows only
            // when activated and only while FullUserRoot is visible.
            foreach (GameObject part in new[] { stats.PlayButton, stats.NoSpinsLeftButton, stats.EndingSoon, stats.TournamentOverLoser,
                stats.TournamentOverProcessingResult, stats.TournamentOverWinner })
            {
                part.transform.SetParent(stats.FullUserRoot.transform, false);
                part.SetActive(false);
            }
            // The no-spins timer text goes inside the no-spins button, which was just moved under
            // FullUserRoot.
            Under(stats.NoSpinsLeftButton, stats.NoSpinsTimerText);
            TextLabel(stats.FullUserRoot, "SpinsLabel", "SPINS");
            TextLabel(stats.PlayButton, "Label", "PLAY");
            stats.PlayButton.AddComponent<Button>();
            TextLabel(stats.NoSpinsLeftButton, "Label", "NO SPINS LEFT");
            TextLabel(stats.EndingSoon, "Label", "ENDING SOON");
            TextLabel(stats.TournamentOverLoser, "Label", "TOURNAMENT OVER");
            TextLabel(stats.TournamentOverWinner, "Label", "YOU WON!");
            TextLabel(stats.TournamentOverProcessingResult, "Label", "PROCESSING RESULTS");
            TextLabel(stats.BasicUserRoot, "Label", "CREATE AN ACCOUNT TO PLAY CASH TOURNAMENTS");
            TextLabel(Child<Button>(stats.BasicUserRoot, "PlayButton").gameObject, "Label", "PLAY");
            // Both roots start hidden, so neither the full-user card nor the upgrade card shows
            // until one is chosen.
            stats.BasicUserRoot.SetActive(false);
            stats.FullUserRoot.SetActive(false);
            return go;
        });
        // The lobby's cash machine row (CashLobby): the tournament machine's art and play, the player's rank, score and
        // time left (TournamentStats), and the last tournament's winners (WinnerStats).
        Prefab("host/CashMachineRow", () =>
        {
            GameObject go = Make(null, "CashMachineRow", typeof(RectTransform), typeof(CashLobby), typeof(LobbyItem), typeof(RawImage));
            var cash = go.GetComponent<CashLobby>();
            LobbyItemParts(go.GetComponent<LobbyItem>());
            // This builds the path Parent/CashMachineMarquee/ScrollView and moves the machine
            // image and loading indicator into that innermost object.
            Under(Make(Make(Make(go, "Parent"), "CashMachineMarquee"), "ScrollView", typeof(ScrollConflictManager)), cash.MachineImage, cash.Loading.transform);
            TextLabel(Child<Button>(go, "PlayButton").gameObject, "Label", "PLAY");
            // The stats object gets its LeaderboardData and friend parts before TournamentStats is
            // added, so those parts are already in place when TournamentStats arrives.
            GameObject self = Make(go, "TournamentStats", typeof(LeaderboardData));
            FriendParts(self.GetComponent<LeaderboardData>());
            var stats = self.AddComponent<TournamentStats>();
            Under(stats.DaysRemaining, stats.DaysText, stats.DaysSuffix);
            Under(stats.HoursRemaining, stats.HoursText);
            var winners = Make(go, "Winners", typeof(WinnerStats)).GetComponent<WinnerStats>();
            // The three winner rows are built directly rather than loaded as prefabs;
            // LeaderboardRow makes them at the root, so the next line is what puts them under
            // "Winners".
            winners.WinnerList = Enumerable.Range(0, 3).Select(i => LeaderboardRow("Winner" + i, null)).ToArray();
            Under(winners.gameObject, winners.WinnerList.Select(w => w.transform).ToArray());
            return go;
        });
        Prefab("host/TournamentHistoryCard", () =>
        {
            GameObject go = Make(null, "TournamentHistoryCard", typeof(RectTransform), typeof(ScrollConflictManager), typeof(TournamentLobbyHistory));
            var history = go.GetComponent<TournamentLobbyHistory>();
            // History rows use the WINNER and RESULT row prefabs registered above.
            history.Winner = Resources.Load<GameObject>("host/TournamentWinnerRow");
            history.Loser = Resources.Load<GameObject>("host/TournamentLoserRow");
            TextLabel(go, "Title", "PAST TOURNAMENTS");
            return go;
        });
        Prefab("host/TournamentCongrats", () =>
        {
            GameObject go = Make(null, "TournamentCongrats", typeof(RectTransform), typeof(CanvasGroup), typeof(TournamentCongratsWinner));
            var congrats = go.GetComponent<TournamentCongratsWinner>();
            TextLabel(go, "Title", "CONGRATULATIONS! YOU WON A CASH TOURNAMENT");
            TextLabel(congrats.ShareButton, "Label", "SHARE");
            return go;
        });

        DialogPrefab<CashMachineLeaderboardDialog>(DialogData.DIALOG.CASH_MACHINE_LEADERBOARD, (go, d) =>
        {
            // The vertical layout stacks the three banners that are moved under BannerParent on
            // the next line.
            d.BannerParent.AddComponent<VerticalLayoutGroup>();
            Under(d.BannerParent, d.InProgressBanner.transform, d.ResultsFinalBanner.transform, d.ResultsNotFinalBanner.transform);
            TextLabel(d.InProgressBanner, "Label", "IN PROGRESS");
            Under(d.InProgressBanner, d.DaysRemaining.transform, d.HoursRemaining.transform);
            Under(d.DaysRemaining, d.DaysText, d.DaysSuffix);
            Under(d.HoursRemaining, d.HoursText);
            TextLabel(d.ResultsFinalBanner, "Label", "FINAL RESULTS");
            TextLabel(d.ResultsNotFinalBanner, "Label", "RESULTS ARE BEING PROCESSED");
            // As in the machine canvas, the placeholder winners scroll view is replaced, but this
            // time by a list built with dialog true.
            UnityEngine.Object.DestroyImmediate(d.WinnersRect.gameObject);
            d.WinnersRect = LeaderboardList(go, "Winners", true).GetComponent<ScrollRect>();
        });
        DialogPrefab<TournamentHistoryDialog>(DialogData.DIALOG.TOURNAMENT_HISTORY, (go, d) =>
        {
            d.Winner = Resources.Load<GameObject>("host/TournamentWinnerRow");
            d.Loser = Resources.Load<GameObject>("host/TournamentLoserRow");
            TextLabel(go, "Title", "TOURNAMENT HISTORY");
        });
        DialogPrefab<CashMachineUpgradeDialog>(DialogData.DIALOG.CASH_MACHINE_UPGRADE, (go, d) =>
        {
            TextLabel(go, "Title", "Cash tournaments are for full accounts. Create your account to play!");
            TextLabel(Child<Button>(go, "Accept").gameObject, "Label", "CREATE ACCOUNT");
        });
    }

    static void RegisterRecentWinnerPrefabs()
    {
        // A recent winner: name, level, picture and the win (coins, or points for a tournament spin).
        Prefab("host/RecentWinnerItem", () =>
        {
            GameObject go = Make(null, "RecentWinnerItem", typeof(RectTransform), typeof(RecentWinnerData));
            // Items are 300 by 400, and the row's viewport is 1000 by 400, so one row height fits
            // and about three items (1000 / 300) show across.
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 400);
            var rw = go.GetComponent<RecentWinnerData>();
            FriendParts(rw);
            // Label gives each placeholder a text component if it lacks one and blanks its text.
            Label(rw.WinCreditsText);
            Label(rw.WinPointsText);
            Label(rw.LevelText);
            // The level text is moved under a new "Level" child.
            Under(Make(go, "Level"), rw.LevelText.transform);
            return go;
        });
        // The recent-winners row of the lobby: a title and a horizontal list paged from the server by offset.
        Prefab("host/RecentWinnerRow", () =>
        {
            GameObject go = Make(null, "RecentWinnerRow", typeof(RectTransform), typeof(WinnerRowName));
            GameObject parent = Make(go, "Parent");
            // This plain "Text" child of Parent is the row's title.
            Make(parent, "Text", typeof(TextMeshProUGUI));
            ScrollRect scroll = ScrollView(parent, "ScrollView");
            // The list scrolls sideways only.
            scroll.horizontal = true;
            scroll.vertical = false;
            scroll.viewport.sizeDelta = new Vector2(1000, 400);
            scroll.gameObject.AddComponent<ScrollConflictManager>();
            var sria = scroll.gameObject.AddComponent<RecentWinnerSRIA2>();
            // TrackTimestamp is set on the row's parameters before the component wakes; the loader
            // starts hidden.
            sria.Parameters.TrackTimestamp = true;
            sria.Parameters.Loader.SetActive(false);
            return go;
        });

        DialogPrefab<RecentWinnerDialog>(DialogData.DIALOG.RECENT_WINNER, (go, d) =>
        {
            // FriendData is on the dialog object already, because DialogPrefab adds the extra
            // components before calling this builder.
            FriendParts(go.GetComponent<FriendData>());
            d.Poster.AddComponent<RawImage>();
            Label(d.BetAmount);
            Label(d.WinAmount);
            Label(d.Time);
            // The three action buttons are moved into ButtonGroup, and each then gets a Button and
            // its label.
            Under(d.ButtonGroup, d.ChatButton.transform, d.SendHeartButton.transform, d.ViewAllProfile.transform);
            d.ChatButton.AddComponent<Button>();
            TextLabel(d.ChatButton, "Label", "CHAT");
            d.SendHeartButton.AddComponent<Button>();
            TextLabel(d.SendHeartButton, "Label", "SEND HEART");
            d.ViewAllProfile.AddComponent<Button>();
            TextLabel(d.ViewAllProfile, "Label", "VIEW PROFILE");
            TextLabel(d.Loading, "Label", "LOADING...");
        }, typeof(FriendData));
    }
}

/// <summary>
/// Names a recent-winners row that lists a tournament's spins after the tournament ("RecentWinnerRow_cash_weekly_02"),
/// so that a typed `call` can page that row: the host's eyes on which row is which, as a player reads its title.
/// </summary>
public class WinnerRowName : MonoBehaviour
{
    /// <summary>
    /// The rename happens in Start, so it reads TournamentKey after the row and its children have
    /// woken.
    /// </summary>
    void Start()
    {
        // The list lives on the Parent/ScrollView child, which is why the search covers children.
        string key = GetComponentInChildren<RecentWinnerSRIA2>().TournamentKey;
        // An empty key leaves the default name "RecentWinnerRow"; a key "k1" gives
        // "RecentWinnerRow_k1"; a null key passes this check and, because C# treats a null in
        // concatenation as empty, gives "RecentWinnerRow_".
        if (key != string.Empty)
        {
            name = "RecentWinnerRow_" + key;
        }
    }
}
