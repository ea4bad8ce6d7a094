/*
 * Serializable pair linking a navigation step to a GameObject, editable in inspectors.
 */
using UnityEngine;

[System.Serializable]
public class NavStepGameObject {
	public NavigationManager.NAV_STEPS Step;
	public GameObject GO;
}
