/*
 * Drives lobby-wide audio from app events. Entering the lobby room starts the ambient music, and
 * entering any other room stops all music. A level-up event plays a one-shot sound. Closing
 * certain promo or gift dialogs while in the lobby resumes the ambient track. Handlers are
 * attached in OnEnable and detached in OnDisable, and all playback goes through the shared
 * AudioManager.
 */
using UnityEngine;
using System;

public class LobbyAudioPlayer : Singleton<LobbyAudioPlayer> {

    public AudioClip ambientLobbyMusicClip;
    public float ambientLobbyMusicVolume = 1;
    public AudioClip LevelUpAudioClip;

    void OnEnable() {
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.ROOM_CHANGED, RoomChanged);
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.LEVEL_UP, LevelUp);
		DialogManager.OnCloseDialog += OnDialogManagerCloseDialog;

    }

    void OnDisable() {
		// The ApplicationManager may already be gone during teardown, so its queue is only touched
		// while the instance still exists.
		if (Singleton<ApplicationManager>.Instance) {
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.ROOM_CHANGED, RoomChanged);
		}
		DialogManager.OnCloseDialog -= OnDialogManagerCloseDialog;
    }

    public void LevelUp(System.Object o, EventArgs i) {
        Singleton<AudioManager>.Instance.PlaySFX(LevelUpAudioClip, 1);
    }

	
    private void RoomChanged(object o, EventArgs i) {
		// The args are cast to EventQueueArgs carrying a RoomChangedEvent, so any other payload
		// type throws here.
		if (((RoomChangedEvent)((EventQueueArgs)i).Item).Room == Machines.Lobby) {
            Singleton<AudioManager>.Instance.PlayMusic(ambientLobbyMusicClip, ambientLobbyMusicVolume);
        }
        else {
            Singleton<AudioManager>.Instance.StopAllMusic();
        }
    }
	
    void OnDialogManagerCloseDialog(DialogData.DIALOG d) {
        switch (d) {
            case DialogData.DIALOG.DAILY_PROMO:
            case DialogData.DIALOG.GIFT:
            case DialogData.DIALOG.TIMED_PROMO:
                if ((Singleton<ApplicationManager>.Instance ? Singleton<ApplicationManager>.Instance.CurrentRoom : null) == Machines.Lobby) {
                    // The music resumes a quarter second after the dialog closes, not right away.
                    Run.After(0.25f, () => {
                        Singleton<AudioManager>.Instance.ResumeMusicClip(ambientLobbyMusicClip, ambientLobbyMusicVolume);
                    });
                }
                break;
			}
        }
}
