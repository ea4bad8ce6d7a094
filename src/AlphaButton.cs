/*
 * Exposes an inspector-editable alpha threshold, default 0.1; Start is empty.
 */
using UnityEngine;
public class AlphaButton : MonoBehaviour
{
    public float AlphaThreshold = .1f;

    void Start ()
    {
    }
}
