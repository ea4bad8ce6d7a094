using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Debug = UnityEngine.Debug;
using BestHTTP;
using Math = System.Math;

/// <summary>
/// Holds the free-spin game's grid, reel strips and payline data, and walks each reel's strip
/// backwards to feed symbols while a reel spins.
/// </summary>
public class FreespinGame : MonoBehaviour
{

	// Grid size.
	public int numberOfReels = 5;
	public int reelHeight = 3;
	public int[][] reelStrips;
	/** A list of payLines.*/
	public Dictionary<string, int[,]> payLines;

	public GameDataBasicInfo basicInfo;

	private int[] reelStops;
	private int[] reelSymbolIndexes;

	public string[] symbols;

	private Slot slot;

	public GameDataMutations mutations;

	public void Awake ()
	{
		slot = GetComponent<Slot>();
		if (slot == null)
		{
			Debug.Log("  FreespinGame Start slot=null!");
		}
	}

	/// <summary>
	/// Returns the symbol at the reel's read position, then steps that position back one, wrapping
	/// from 0 to the last index. With strip length 20, indexes run 5, 4, ... 0, 19. With no strip,
	/// it cycles prefab indexes instead.
	/// </summary>
	public int getNextSymbol(int reel0) {
		var symbolIndex = 0;

		var targetReel = reelStrips[reel0];
		if (targetReel == null || targetReel.Length == 0) {
			symbolIndex = reelSymbolIndexes[reel0];
			reelSymbolIndexes[reel0] = reelSymbolIndexes[reel0] == 0 ? slot.symbolPrefabs.Count - 1 : reelSymbolIndexes[reel0] - 1;
		}
		else {

			symbolIndex = targetReel[reelSymbolIndexes[reel0]];
			reelSymbolIndexes[reel0] = reelSymbolIndexes[reel0] == 0 ? targetReel.Length - 1 : reelSymbolIndexes[reel0] - 1;
		}

		return symbolIndex;
	}

	/// <summary>
	/// Sets the reel's stop and read position after calcSpinToNumStops; reels without a strip are
	/// left untouched.
	/// </summary>
	public void calcSpinToNumStops(int reel0, int stopToSpinTo, int numStops)
	{
		var reelStrip = reelStrips[reel0];

		if (reelStrip == null || reelStrip.Length == 0) {
			return;
		}

		reelStops[reel0] = stopToSpinTo + numStops;
		// Wraps the stop into the strip. With length 20, stop 18 and 5 stops, 23 becomes 3. The
		// loop handles any multiple of the length.
		while(reelStops[reel0] >= reelStrip.Length) {
			reelStops[reel0] -= reelStrip.Length;
		}

		// Starts reading above the stop by the edge symbols plus one, so the symbols fed last land
		// on the stop. With stop 3 and 2 edge symbols, 0 wraps to 19 after the next step.
		reelSymbolIndexes[reel0] = reelStops[reel0] - slot.numEdgeSymbols - 1;
		while (reelSymbolIndexes[reel0] < 0) {
			reelSymbolIndexes[reel0] += reelStrip.Length;
		}
	}

	/** Method to create the grid from the grid specs.*/
	public void setGrid (Vector2 grid)
	{
		// Slot's reel height is set before numberOfReels so the slot sees the new height; a
		// missing Slot leaves only this component updated.
		reelHeight = (int)grid.y;
		if (slot != null)
		{
			slot.reelHeight = reelHeight;
		}
		numberOfReels = (int)grid.x;
		reelHeight = (int)grid.y;
	}

	/** Method to create the reels from the reelStrips.
	@param reelStrips an array from game data of int arrays.*/
	public void setReelStrips (int[][] reelstrips)
	{
		reelStrips = reelstrips;

		if (reelStrips == null)
		{
			Debug.Log("FreespinGame setReelStrips this.reelStrips=null!");
			return;
		}

		// One stop and one read index per strip; both arrays are rebuilt, so earlier positions are
		// lost.
		int numReelStrips = reelStrips.GetLength(0);

		reelStops = new int[numReelStrips];
		reelSymbolIndexes = new int[numReelStrips];

		// Initialize the stops to 0.
		for (int i = 0; i < numReelStrips; i++) {
			reelStops [i] = 0;
		}
	}

	private static void DebugLogReelStrips(int[][] reelstrips, string dbg = "")
	{
		string s = "  DebugLogReelStrips:" + dbg + "\n";
		if (reelstrips == null)
		{
			s += "  reelstrips=null!\n";
		}
		else
		{
			int numReelStrips = reelstrips.GetLength(0);
			s += "   numStrips=" + numReelStrips + "\n";
			for (int i = 0; i < numReelStrips; i++)
			{
				int numStops = reelstrips[i].GetLength(0);
				s += "    numStops for reelstrips[" + i + "]=" + numStops + "\n";
				for (int j = 0; j < numStops; j++)
				{
					s += "    reelstrips[" + i + "][" + j + "]=" + reelstrips[i][j] + "\n";
				}
			}
		}
		Debug.Log(s);
	}

	/** Method to set the symbols array.
	@param symbols an array from game data of strings.*/
	public void setSymbols (string[] symbols)
	{
		this.symbols = symbols;
	}

	/** Method to set the payLines dictionary.
	@param payLines a dictionary from game data of 2D int arrays indexed by string.*/
	public void setPayLines (Dictionary<string, int[,]> paylines)
	{
		payLines = paylines;
	}

	/** Method to set the basic Info.
	@param basicInfo the basic info from game data.*/
	public void setBasicInfo (GameDataBasicInfo info)
	{
		basicInfo = info;
	}

	/** Method to set the mutations from game data.
	@param mutations the mutations from game data.*/
	public void setMutations (GameDataMutations mutations)
	{
		this.mutations = mutations;
	}
}
