using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// StopMap pairs a function name with either stop strings, an outcome string, or options plus stops
/// and a stop game, which defaults to "base01". DebugOutcomes is empty.
/// </summary>
public class StopMap
{
	public string Function;
	public string[] Stops;
	public string Outcome = "";
	public Dictionary<string, string> Options;

	public string StopGame;

	public StopMap(string name, string[] stop)
	{
		Function = name;
		Stops = stop;
	}

	public StopMap(string name, string outcome)
	{
		Function = name;
		Outcome = outcome;
	}

	public StopMap(string name, Dictionary<string, string> options, string[] stops, string stopGame = "base01")
	{
		Function = name;
		Options = options;
		Stops = stops;
		StopGame = stopGame;
	}
}

public class DebugOutcomes
{
	public DebugOutcomes()
	{
		
	}
}
