/*
 * Holds the same inspector settings as MachineSpecialEffects, namely prefab, animation names,
 * sounds and active game names, with no behavior.
 */
using System.Collections.Generic;
using UnityEngine;

public class MachineSpecialEffectsInfo : MonoBehaviour
{
	public GameObject machineSpecialEffectsPrefab;
	public string onExpandReelsAnimationName;
	public string onExpandedReelsCompletedAnimationName;
	public AudioClip onExpandReelsAudioClip;
	public AudioClip onExpandedReelsCompletedAudioClip;
	public List<string> activeGameNames;
}
