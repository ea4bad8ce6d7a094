/*
 * A singleton holding particle entries. At Start it plays the AUTO entries through CheckAndPlay
 * and leaves the MANUAL ones alone. StartParticleSystemWithTag returns the first entry whose Tag
 * matches and plays it if it is not already playing. StopParticleSystem stops a system and
 * deactivates its GameObject.
 */
using UnityEngine;
using EventHandler = System.EventHandler;
using EventType = Constants.EVENT_TYPE;
using CommonExtensions;

public class ParticleSystemManager : Singleton<ParticleSystemManager>
{
	public ParticleObject[] ParticleObjects;
	public bool onlyEnableInLobby = true;

	void Start ()
	{
		if (ParticleObjects == null)
		{
			return;
		}
		foreach (var particle in ParticleObjects)
		{
			if (particle == null)
			{
				return;
			}
			if (particle.ParticleGameObject == null)
			{
				return;
			}
			switch (particle.Mode)
			{
				case ParticleObject.TRIGGER_MODE.AUTO:
				particle.ParticleGameObject.CheckAndPlay();
				break;
				
				case ParticleObject.TRIGGER_MODE.MANUAL:
				continue;
			}
		}
	}

	public void StopParticleSystem(ParticleSystem ps)
	{
		if (ps != null)
		{
			ps.Stop();
			ps.gameObject.SetActive(false);
		}
	}

	public ParticleSystem StartParticleSystemWithTag(string tag)
	{
		if (ParticleObjects == null)
		{
			return null;
		}
		foreach (var particle in ParticleObjects)
		{
			if (particle == null)
			{
				return null;
			}
			if (particle.ParticleGameObject == null)
			{
				return null;
			}
			if (particle.Tag == tag)
			{
				if (!particle.ParticleGameObject.isPlaying)
				{
					particle.ParticleGameObject.CheckAndPlay();
				}
				return particle.ParticleGameObject;
			}
		}
		return null;
	}

	public void OnDestroy()
	{
		if (Singleton<ApplicationManager>.Instance)
		{
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(EventType.ROOM_CHANGED, RoomChanged);
		}
		// The Singleton base teardown runs after the event-queue unsubscribe.
		base.OnDestroy ();
	}

	private void RoomChanged(object o, System.EventArgs i)
	{
		var args = (RoomChangedEvent)((EventQueueArgs)i).Item;
		// The whole manager object is active only in the lobby room.
		if (args.Room == Machines.Lobby)
		{
			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

}

[System.Serializable]
public class ParticleObject
{
	public ParticleSystem ParticleGameObject;
	public TRIGGER_MODE Mode;
	public string Tag;

	public enum TRIGGER_MODE { AUTO, MANUAL }
}
