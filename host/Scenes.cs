// The scene builders: what the game's scenes would hold, in their plainest form. Each creates the objects that the
// code finds by name, path or tag, with the components it gets from them; the engine stand-in fills their
// serialized engine-typed fields with blank placeholders, and the builders set the project-typed ones a job needs.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    public static void Register()
    {
        EngineLoop.RegisterScene("Loading", BuildLoading);
        EngineLoop.RegisterScene("Lobby", BuildLobby);
        EngineLoop.RegisterScene("Machine", BuildMachine);
        RegisterBonusResources();
        RegisterLobbyResources();
    }

    /// <summary>A new active object under parent (or at the root) with the given components.</summary>
    public static GameObject Make(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
        }
        foreach (Type t in components)
        {
            go.AddComponent(t);
        }
        return go;
    }

    /// <summary>A text child of parent named name, showing a fixed label as a prefab's static text does; returns parent.</summary>
    static GameObject TextLabel(GameObject parent, string name, string text)
    {
        Make(parent, name, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>().text = text;
        return parent;
    }

    /// <summary>A text on the object (added if it has none), showing text.</summary>
    static TMP_Text Label(GameObject go, string text = "")
    {
        TMP_Text label = go.GetComponent<TMP_Text>() ?? go.AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>Moves each part (a placeholder the serializer made for a field) under the parent.</summary>
    static void Under(GameObject parent, params Component[] parts)
    {
        foreach (Component c in parts)
        {
            c.transform.SetParent(parent.transform, false);
        }
    }

    static void Basics()
    {
        Make(null, "Main Camera", typeof(Camera)).tag = "MainCamera";
        Make(null, "EventSystem", typeof(EventSystem)).AddComponent<DontDestroyOnLoadComponent>().ID = 2;
    }

    /// <summary>"Loading": the persistent managers and the navigation canvas.</summary>
    static void BuildLoading()
    {
        Basics();
        GameObject canvas = Make(null, "LoadingCanvas", typeof(Canvas), typeof(CanvasScaler));
        canvas.AddComponent<DontDestroyOnLoadComponent>().ID = 1;
        GameObject nav = Make(Make(canvas, "Root"), "Navigation", typeof(CanvasGroup));
        var navMan = nav.AddComponent<NavigationManager>();
        navMan.NavStepGameObjects = Enum.GetValues(typeof(NavigationManager.NAV_STEPS)).Cast<NavigationManager.NAV_STEPS>()
            .Where(s => s != NavigationManager.NAV_STEPS.STEP_INVALID)
            .Select(s => new NavStepGameObject { Step = s, GO = NavStepObject(nav, s) }).ToArray();
        SocialNavSteps(nav);

        GameObject loader = Make(null, "PersistentLoader");
        loader.AddComponent<DontDestroyOnLoadComponent>().ID = 0;
        AccountSteps(nav);
        foreach (Type t in new[] {
            typeof(Logger), typeof(ApplicationManager), typeof(EventLoop), typeof(APIHandler), typeof(GameDataLoader),
            typeof(Localization), typeof(DialogManager), typeof(LobbyData), typeof(HeartData), typeof(IAPManager),
            typeof(PushNotification), typeof(SessionInitializer), typeof(ConnectionManagerHTTP), typeof(FacebookManager),
            typeof(InternalErrorHandler), typeof(BaseLoader) })
        {
            loader.AddComponent(t);
        }
        SettingsParts(loader);
        BonusLoadingParts(nav, loader);
        LoadingForLobby(canvas, loader);
        MachineLoadingParts(canvas, nav);
    }

    /// <summary>A navigation step's object: a canvas group with the step's data component(s).</summary>
    static GameObject NavStepObject(GameObject nav, NavigationManager.NAV_STEPS step)
    {
        GameObject go = Make(nav, step.ToString(), typeof(CanvasGroup), typeof(NavStepGenericData));
        string data = NavStepData(step);
        if (data != null)
        {
            go.AddComponent(Type.GetType(data + ", Game"));
        }
        go.SetActive(false);
        return go;
    }

    static string NavStepData(NavigationManager.NAV_STEPS step)
    {
        switch (step)
        {
            case NavigationManager.NAV_STEPS.STEP_START: return "NavStepStartData";
            case NavigationManager.NAV_STEPS.STEP_START_AGE_GATE: return "NavStepStartAgeGateData";
            case NavigationManager.NAV_STEPS.STEP_EMAIL_SEARCH: return "NavStepEmailSearchData";
            case NavigationManager.NAV_STEPS.STEP_EMAIL_VERIFY: return "NavStepEmailVerifyData";
            case NavigationManager.NAV_STEPS.STEP_EMAIL_REENTER: return "NavStepEmailReenterData";
            case NavigationManager.NAV_STEPS.STEP_FINAL: return "NavStepFinalData";
            case NavigationManager.NAV_STEPS.STEP_PLEASE_WAIT: return "NavStepPleaseWaitData";
            case NavigationManager.NAV_STEPS.STEP_SHOW_BASIC_PROFILE: return "NavStepShowBasicProfileData";
            case NavigationManager.NAV_STEPS.STEP_SHOW_FULL_PROFILE: return "NavStepShowFullProfileData";
            case NavigationManager.NAV_STEPS.STEP_EDIT_FULL_PROFILE: return "NavStepEditFullProfileData";
            case NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_FULL_INFO: return "NavStepEditFullProfileData";
            case NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_CHOICE: return "NavStepAcctCreateData";
            case NavigationManager.NAV_STEPS.STEP_SHOW_ALL_FRIENDS: return "NavStepShowAllFriendsData";
            case NavigationManager.NAV_STEPS.STEP_SHOW_FRIEND_REQUESTS: return "NavStepShowAllFriendsData";
            case NavigationManager.NAV_STEPS.STEP_SHOW_FRIEND_PROFILE: return "NavStepShowFriendProfileData";
            case NavigationManager.NAV_STEPS.STEP_SHOW_HEART_FRIENDS: return "NavStepShowHeartFriendsData";
            case NavigationManager.NAV_STEPS.STEP_SHOW_NOTIFICATIONS: return "NavStepShowNotificationsData";
            case NavigationManager.NAV_STEPS.STEP_FTUE_DAILY_COMP: return "NavStepFTUEDailyCompData";
            case NavigationManager.NAV_STEPS.STEP_FTUE_COLLECT_COMP: return "NavStepFTUECollectCompData";
            case NavigationManager.NAV_STEPS.STEP_FTUE_LEVEL_UP: return "NavStepFTUELevelUpData";
        }
        return null;
    }
}
