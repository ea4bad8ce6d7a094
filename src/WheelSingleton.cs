/*
 * Singleton that holds only a wheel prefab reference, assignable in the inspector.
 */
using UnityEngine;

public class WheelSingleton : Singleton<WheelSingleton> {
    public GameObject DailyCompWheelPrefab;
}
