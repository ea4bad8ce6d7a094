/*
 * Each time this object is enabled, moves it to the last sibling slot, so it draws above its UI
 * siblings.
 */
using UnityEngine;

public class BringToFront : MonoBehaviour
{
    void OnEnable ()
    {
        transform.SetAsLastSibling();
    }
}
