using System;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

public class Experience : MonoBehaviour {

	// Use this for initialization
	void Start ()
    {
        
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    /// <summary>
    /// Handles the EventQueueArgs for <see cref="Constants.EVENT_TYPE.USER_XP_INFO"/> 
    /// and updates the user that this experience object is associated to
    /// </summary>
    /// <param name="o">The sender</param>
    /// <param name="i">The event</param>
    /// <param name="setOrUpdate">If set to <c>true</c> set or update.</param>
    public static void Handle(object o, EventArgs i, bool setOrUpdate=true)
    {
        // The same set-or-update convention as DailyCompManager.Handle: true reads
        // data.session.experience, false reads a top-level experience node.
        Event e = ((EventQueueArgs)i).Item;
        JSONNode r_experience = null;
        if (setOrUpdate)
        {
            r_experience = e.data["data"]["session"]["experience"];
        }
        else
        {
            r_experience = e.data["experience"];
        }
        if (r_experience != null)
        {
            // XP is always written when the node is present; the level entries update only when
            // present, so a partial response keeps the previous levels.
            ApplicationManager.Instance.User.XP = r_experience["current_xp"].AsInt64;
            if (r_experience["current_level"] != null)
            {
                // Each level stores its number together with its XP value.
                ApplicationManager.Instance.User.CurrentXPLevel.Set(r_experience["current_level"]["level"].AsInt64, r_experience["current_level"]["xp"].AsInt64);
            }
            if (r_experience["next_level"] != null)
            {
                ApplicationManager.Instance.User.NextXPLevel.Set(r_experience["next_level"]["level"].AsInt64, r_experience["next_level"]["xp"].AsInt64);
            }
            
        }
    }
}
