/*
 * Serializable set of pay values and anticipation flags with their two sounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PaysWrapper
{

	public List<int> pays;
	public List<bool> anticipate;
	public AudioClip paySound;
	public AudioClip anticipationSound;
}
