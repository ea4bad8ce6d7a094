/*
 * Serializable description of a symbol set: type, symbols, scatter count, wild allowance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

[System.Serializable]
public class SetsWrapper {
		public SetsType typeofSet;
		public List<int> symbols;
		public int scatterCount;
		public bool allowWilds = true;
}
