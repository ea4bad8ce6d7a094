/*
 * Serializable lists, edited in the Unity inspector, that pair winning-animation keys with audio
 * clips and audio clips with playback volumes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MachineSoundsInfo : MonoBehaviour
{
	[SerializeField]
	public List<winningAnimationClipEntry> listOfWinningAnimationClips;
	[SerializeField]
	public List<clipVolumeEntry> listOfClipVolumes;

	[Serializable]
	public class winningAnimationClipEntry
	{
		public string key;
		public AudioClip clip;
	}

	[Serializable]
	public class clipVolumeEntry
	{
		public AudioClip clip;
		public float volume;
	}
}
