/*
 * Keeps one persistent object per ID across scene loads. The first object with an ID survives, and
 * any later one with that ID destroys itself in Awake. DestroyAllDDOL removes the recorded objects
 * and clears their flags.
 */
using System;
using UnityEngine;

public class DontDestroyOnLoadComponent : MonoBehaviour
{
    public int ID;
    /// <summary>
    /// Six slots, so ID must be 0–5 or Awake throws IndexOutOfRangeException.
    /// </summary>
    private static bool[] created = new bool[6];
    private static GameObject[] createdObjects = new GameObject[created.Length];
    void Awake()
    {
        if (!created[ID])
        {
            DontDestroyOnLoad(gameObject);
            Logger.Info(String.Format("DDOL Object ID: {0} Name: {1} created", ID, name));
            created[ID] = true;
            createdObjects[ID] = gameObject;
        }
        else
        {
            Debug.LogWarning("DDOL Manager: Scene reload, killing duplicate");
            Destroy(gameObject);
        }
    }

    public static void DestroyAllDDOL()
    {
        for (int i = 0; i < createdObjects.Length; ++i)
        {
            DestroyImmediate(createdObjects[i]);
            created[i] = false;
        }
    }
}
