/*
 * While the lobby is the current room, checks the screen size every LateUpdate. On any change it
 * classifies the layout as landscape or portrait and enqueues an OrientationChangedEvent.
 */
using UnityEngine;

public class LobbyResize : MonoBehaviour {
	private int oldScreenWidth = -1;
	private int oldScreenHeight = -1;

	private Constants.ORIENTATION orientation;

	void Awake () {
		// Seeding with the current size means no event fires until the size differs from the one
		// seen at Awake.
		oldScreenWidth = Screen.width;
		oldScreenHeight = Screen.height;
	}

	void LateUpdate () {
		if (Singleton<ApplicationManager>.Instance.CurrentRoom == Machines.Lobby) {
			if (Screen.width != oldScreenWidth || Screen.height != oldScreenHeight) {
				float cameraHeight = Camera.main.orthographicSize * 2;
				float cameraWidth = cameraHeight / Screen.height * Screen.width;

				float designAspectRatio = cameraHeight;

				// World width exceeds world height exactly when Screen.width exceeds
				// Screen.height. For example, 1920x1080 with orthographicSize 5 gives height 10
				// and width about 17.8, so landscape.
				if (cameraWidth > designAspectRatio) {
					orientation = Constants.ORIENTATION.LANDSCAPE;
				} else {
					orientation = Constants.ORIENTATION.PORTRAIT;
				}

				OrientationChangedEvent ev = new OrientationChangedEvent (this, orientation);
				Singleton<ApplicationManager>.Instance.EvtQueue.Enqueue (ev);

				oldScreenWidth = Screen.width;
				oldScreenHeight = Screen.height;
			}
		}
	}
}
