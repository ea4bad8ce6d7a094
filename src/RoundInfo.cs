using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One round of a multi-round pick'em board. A struct: the game fills its array element by
/// element.
/// </summary>
public struct RoundInfo
{
    public GameObject roundGO;
    public GameObject board;
    public GameObject end;
    public List<GameObject> picks;
}
