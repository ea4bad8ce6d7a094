using UnityEngine;

/// <summary>
/// RandomExpandingReels - hide the back ground with an otherwide unseen cage. 
/// 
/// </summary>
public class RandomExpandingReelsInfo : MonoBehaviour
{
	public float rowHeight       = 2.49f;      // accurate enough to look good in fade in preview, make it smaller to move reels apart, larger to close a gap that appears
	public int numStartingRows   = 3;
	public int maxRows           = 6;
}
