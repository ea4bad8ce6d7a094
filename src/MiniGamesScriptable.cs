using UnityEngine;

/// <summary>
/// The mini game prefabs, loaded from Resources at "ScriptableObjects/Asset/MiniGames".
/// </summary>
public class MiniGamesScriptable : ScriptableObject
{
    public GameObject WheelMiniGamePrefab;
    public GameObject TwoHourMiniGamePrefab;
    public GameObject TwoHourPrefabWithMultiplier;
    public GameObject CandyMachinePrefab;
}
