using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;

using Object = UnityEngine.Object;
using CommonExtensions;

/// <summary>
/// Searches for other players and puts results in Result Content.
/// Monitors an input field, requests the SEARCH_USERS API and spawns
/// a FriendBar prefab for each result, populated with the collected data.
/// </summary>
public class SearchLobby : MonoBehaviour
{
    /// <summary>
    /// Search input; editing finishes and then starts a search.
    /// </summary>
    [SerializeField] public InputField InputField;
    [SerializeField] public GameObject ResultContent;
	public GameObject LoadingPrefab;
    public GameObject FriendBarPrefab;

    /// <summary>
    /// Bottom padding per result when the result list is long.
    /// </summary>
    public int PerResultHeight = 360;

    public int MinResultsForBottomAdjust = 5;

    [SerializeField]
    void Start()
    {
        
        if (InputField)
        {
            // Clears earlier listeners so each end of editing searches only once.
            InputField.onEndEdit.RemoveAllListeners();
            InputField.onEndEdit.AddListener(StartSearch);
        }
    }

    void OnEnable()
    {

    }

    void Clear()
    {
		ResultContent.transform.DestoryAllChilds();
    }

	void ShowLoading()
	{
		GameObject loading = TrashMan.spawn(LoadingPrefab, Vector3.zero, Quaternion.identity);
		loading.transform.SetParent(ResultContent.transform);
		loading.transform.localScale = Vector3.one;

		
	}
	
    void StartSearch(string line)
    {
        Logger.Info("Search Line: " + line);

        Clear();

        // An empty line clears the results and resets the bottom padding without calling the API.
        if (line.Length == 0)
        {
            AdjustLobbyBottom(0);
            return;
        }

		ShowLoading();
        ApplicationManager.Instance.API.SEARCHUSERS(line);
        // One-shot subscription; the handler unsubscribes when the first result arrives.
        ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SEARCH_USERS, SearchResults);
    }

    private void SearchResults(object sender, EventArgs ea)
    {
        // Unsubscribe ASAP
        ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SEARCH_USERS, SearchResults);
        
        // Assumes the event carries a "search_results" array.
        JSONArray results = ((EventQueueArgs) ea).Item.data["search_results"].AsArray;

        // Clears again to remove the loading indicator added by ShowLoading.
        Clear();

        for (int i = 0; i < results.Count; i++ )
        {
            var da = results[i];

            GameObject friendBarGB = TrashMan.spawn(FriendBarPrefab, Vector3.zero, Quaternion.identity);
            friendBarGB.transform.SetParent(ResultContent.transform);
            friendBarGB.transform.localScale = Vector3.one;
            
            FriendData friendData = friendBarGB.GetComponent<FriendData>();
            if (friendData != null)
            {
                friendData.SetData(da);
                friendData.DownloadPhoto();
            }
            
            // friendData is used here even when it was null above.
            Button b = friendData.ProfilePic.GetComponent<Button>();
            if (b!= null)
            {
                b.GetComponent<Button>().onClick.RemoveAllListeners();
                b.onClick.AddListener(() => GotoProfile(friendBarGB, friendData));
            }

            Transform nameobj = friendBarGB.transform.Find("Name");
            if (nameobj != null)
            {
                b = nameobj.GetComponent<Button>();
                b.GetComponent<Button>().onClick.RemoveAllListeners();
                b.onClick.AddListener(() => GotoProfile(friendBarGB, friendData));
            }
        }
        // Padding is resized to the number of results shown.
        AdjustLobbyBottom(results.Count);
    }

    /// <summary>
    /// Navigate to profile.
    /// To do this we
    /// 1) push the user id onto the profile view stack
    /// 2) go to profile
    /// </summary>
    public void GotoProfile(GameObject friendBar, FriendData fd)
    {
        // The profile view reads the user id from the top of this stack.
        NavigationManager.Instance.UserData.ViewProfileUserIdStack.Push(fd.Info.UserId);
        NavigationManager.Instance.ShowProfile(false, true);
    }

	/// <summary>
	/// For a few extra results, we can't allow the social tab to stay at its default height.
	/// Leads to issues clicking both the logo and random results.
	/// </summary>
	public void AdjustLobbyBottom(int resultCount=0)
	{
		Transform socialtab = transform.parent.parent;
		if (socialtab)
		{
			VerticalLayoutGroup vlg = socialtab.GetComponent<VerticalLayoutGroup>();
			if (vlg)
			{
				RectOffset p = vlg.padding;
				// At or above the threshold, padding is (count+1) bars, e.g. 5 results at 360 give
				// 2160; below it, the lobby's default heart padding.
				if (resultCount >= MinResultsForBottomAdjust)
				{
					p.bottom = PerResultHeight * resultCount + PerResultHeight;
					LayoutRebuilder.MarkLayoutForRebuild(socialtab.GetComponent<RectTransform>());
				}
				else
				{
					p.bottom = LobbyCreator.Instance.HeartPadding.bottom;
					LayoutRebuilder.MarkLayoutForRebuild(socialtab.GetComponent<RectTransform>());
				}
			}
		}
	}
}
