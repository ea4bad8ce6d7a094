using UnityEngine;

/// <summary>
/// A door of a pick'em board with its reveal animations. A struct: the game fills its array
/// element by element.
/// </summary>
public struct PickDoorInfo
{
    public GameObject doorGO;
    public AnimateImages[] doorScripts;
}
