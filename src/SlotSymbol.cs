/*
 * Unity component holding a wild flag and three public integer indices, with no behaviour of its
 * own.
 */
using UnityEngine;

public class SlotSymbol : MonoBehaviour {
    public bool isWild;
    public int symbolIndex;
    public int resolveIndex;
    public int reelIndex;
}
