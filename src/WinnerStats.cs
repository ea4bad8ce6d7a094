/*
 * Shows the winners of the parent cash lobby's tournament in a fixed set of slots. Each slot is
 * filled from the lobby layout's winner list.
 */
using UnityEngine;

public class WinnerStats:MonoBehaviour
{
		public GameObject[] WinnerList;

		void Start()
		{
				CashLobby lobby = null;

				lobby = GetComponentInParent<CashLobby>();
				if (lobby == null)
						return;


				// All slots are hidden first, so slots with no winner stay hidden.
				foreach (var go in WinnerList)
					go.SetActive(false);


				var tInfo = (ApplicationManager.Instance.User.Tournament != null ? ApplicationManager.Instance.User.Tournament.GetTournamentInfo(lobby.TournamentKey) : null);


				if (tInfo != null)
				{
						var layout = (CashMachineLobbyLayout)Singleton<LobbyData>.Instance.GetCashMachineLayout(lobby.TournamentKey);

						// Winners beyond the number of slots are skipped. For example, three
						// winners and five slots show the first three slots.
						for (int i = 0; i < layout.Winners.Count; i++)
						{
							if (i < WinnerList.Length)
							{
								WinnerList[i].GetComponent<LeaderboardData>().SetDataWithGO(this, layout.Winners[i]);
								WinnerList[i].SetActive(true);
							}
						}
				}

		}

		void OnDisable()
		{
		}

		void OnDestroy()
		{
		}
}
