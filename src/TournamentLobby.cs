/*
 * Whenever enabled, shows a fading congratulations panel for each post-contest tournament the user
 * won, if its results are finalized and it is flagged for congratulations. ShowCongratsWithKey
 * shows one panel on demand. Each panel is created under the lobby with its offsets zeroed. After
 * a frame it fades in and receives its tournament key, which is also pushed into its flagged
 * localization texts.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TournamentLobby : MonoBehaviour {
	public GameObject CongratsPrefab;

	private void OnEnable () {
		// Stops panel setups still pending from an earlier enable before starting new ones.
		StopAllCoroutines ();
		ShowCongrats ();
	}

	IEnumerator CreateCongratsPrefab (string tKey) {
		var go = Instantiate (CongratsPrefab, Vector3.zero, Quaternion.identity);
		var lobbyPanel = GetComponentInParent<TournamentLobby> ();
		go.transform.SetParent (lobbyPanel.transform);
		go.transform.localScale = Vector3.one;
		// Zeroed offsets make the panel's edges sit exactly on its anchors within the lobby.
		go.GetComponent<RectTransform> ().offsetMin = Vector2.zero;
		go.GetComponent<RectTransform> ().offsetMax = Vector2.zero;
		/* wait for end of frame */
		yield return new WaitForEndOfFrame ();
		// Runs one frame after creation: alpha is reset to 0, then tweened to 1 over half a
		// second.
		go.GetComponent<CanvasGroup> ().alpha = 0;
		go.GetComponent<CanvasGroup> ().DOFade (1.0f, 0.5f);
		go.GetComponent<TournamentCongratsWinner> ().tournamentKey = tKey;
		var localizationTexts =
			(LocalizationText[]) go.GetComponentsInChildren<LocalizationText> ();
		foreach (LocalizationText loc in localizationTexts) {
			// Only texts flagged with AppendTournamentKey get the key and a refresh.
			if (!loc.AppendTournamentKey) continue;
			loc.TournamentKey = tKey;
			loc.UpdateLoc (null, null);
		}
	}

	public void ShowCongratsWithKey (string tKey) {
		StartCoroutine (CreateCongratsPrefab (tKey));
	}

	void ShowCongrats () {
		var tournamentData = Singleton<ApplicationManager>.Instance.User.Tournament;
		if (tournamentData == null) return;
		var showList = tournamentData.GetTournamentsWithState (TournamentInfo.CURRENT_STATE.POST_CONTEST);
		for (int i = 0; i < showList.Count; i++) {
			var t = showList[i];
			if (!t.ResultsFinalized || !t.IsWinner || !t.ShowCongratulations) continue;
			StartCoroutine (CreateCongratsPrefab (t.TournamentKey));
		}
	}
}
