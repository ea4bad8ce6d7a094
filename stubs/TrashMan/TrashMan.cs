// Stand-in for TrashMan (prime31 object pool): working replacement without pooling; spawn = Instantiate.
using UnityEngine;

public static class TrashMan
{
    public static GameObject spawn(GameObject go, Vector3 position, Quaternion rotation)
    {
        return Object.Instantiate(go, position, rotation);
    }
}
