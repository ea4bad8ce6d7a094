using UnityEngine;

/// <summary>
/// Turns the texture of this object's material round at angularSpeed degrees per second, one full
/// turn scrolling the texture once across.
/// </summary>
public class UVAnimator : MonoBehaviour
{
    public float angularSpeed = 90f;

    Renderer rend;
    float angle = 0f;

    void Start()
    {
        rend = GetComponent<Renderer>();
    }

    void Update()
    {
        if (!rend)
            return;

        angle = (angle + angularSpeed * Time.deltaTime) % 360f;
        rend.material.mainTextureOffset = new Vector2(angle / 360f, 0f);
    }
}
