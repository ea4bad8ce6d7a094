/*
 * Lets clicks on a UI Image count only where the sprite's pixel under the pointer is not nearly
 * transparent. Start caches the Image and checks that its texture is readable, logging an error if
 * it is not. The canvas raycast system then calls IsRaycastLocationValid for each hit test, which
 * maps the screen point into the sprite's texture coordinates and samples alpha there.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AlphaButtonClickMask : MonoBehaviour, ICanvasRaycastFilter {
    protected Image _image;

    public void Start() {
        _image = GetComponent<Image>();

        Texture2D texture2D = _image.sprite.texture;
        bool startsWithError = false;

        if (texture2D != null) {
            try {
                // GetPixels32 throws a UnityException when the texture is not readable; the pixels
                // are discarded, and only the throw matters.
                texture2D.GetPixels32();
            } catch (UnityException e) {
                Debug.LogError(e.Message);
                startsWithError = true;
            }
        } else {
            startsWithError = true;

        }
        if (startsWithError) {
            Debug.LogError("This script need an Image with a readbale Texture2D to work.");
        }
    }

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) {
        Vector2 localPositionOffCenter;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_image.rectTransform, sp, eventCamera, out localPositionOffCenter);

        Vector2 pivot = _image.rectTransform.pivot;
        
        // Turns the pivot-relative local point into a 0..1 fraction of the rect: with pivot 0.5
        // and offset -50 in a 200-wide rect, x is 0.25.
        Vector2 localPositionPercent = new Vector2(pivot.x + localPositionOffCenter.x / _image.rectTransform.rect.width , pivot.y + localPositionOffCenter.y / _image.rectTransform.rect.height);
        
        Vector2 spritePosition = new Vector2(_image.sprite.rect.x + localPositionPercent.x * _image.sprite.rect.width,
                                            _image.sprite.rect.y + localPositionPercent.y * _image.sprite.rect.height
                                    );

        // shift clicked pos based on sprite rect
        spritePosition.x /= _image.sprite.texture.width;
        spritePosition.y /= _image.sprite.texture.height;
        
        // Bilinear sampling takes normalized UVs; the 0.1 alpha cutoff is fixed here.
        bool validArea = _image.sprite.texture.GetPixelBilinear(spritePosition.x, spritePosition.y).a > 0.1f;

        return validArea;
    }
}
