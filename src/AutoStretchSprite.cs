using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swaps between portrait and landscape sprites and scales the object to fill an orthographic camera
/// view.
/// </summary>
public class AutoStretchSprite : MonoBehaviour
{
    public Sprite PotraitImage;
    public Sprite LandscapeImage;

    public bool KeepAspectRatio;
    public bool ExecuteOnUpdate;

    private Vector3 imgScale = new Vector3 (1, 1, 1);
    private Image sr;
    private int oldScreenWidth = -1;
    private int oldScreenHeight = -1;

    // Use this for initialization
    void Start()
    {
        sr = GetComponent<Image>();

        Resize(KeepAspectRatio);
        
        oldScreenWidth = Screen.width;
        oldScreenHeight = Screen.height;
    }

    void FixedUpdate()
    {
        // for web it's possible to resize your browser window on PC. usually the scene will not change when you dynamically resize the window
        // this function makes it possible to retina / autostretching in such a case for WebPlayer. this of course can have a small impact on performance
        if (ExecuteOnUpdate || Screen.width != oldScreenWidth || oldScreenHeight != Screen.height) // Check for a screen size change
        {
            Resize(KeepAspectRatio);
            oldScreenWidth = Screen.width;
            oldScreenHeight = Screen.height;
        }
    }

    public void Resize(bool keepAspect = false)
    {
        // Does nothing while the Image has no sprite, even if orientation sprites are set.
        if (sr.sprite == null) return;
        // A square screen counts as landscape.
        if (Screen.height > Screen.width)
        {
            sr.sprite = PotraitImage;
        }
        else
        {
            sr.sprite = LandscapeImage;
        }

        var width = sr.sprite.bounds.size.x;
        var height = sr.sprite.bounds.size.y;

        var worldScreenHeight = Camera.main.orthographicSize * 2.0f;
        // The world width comes from the ortho height times the aspect. Size 5 on 1920x1080 gives
        // 10 by about 17.78.
        var worldScreenWidth = ((worldScreenHeight / Screen.height) * Screen.width);

        if (keepAspect)
        {
            var scaleRatio = new Vector2(width / height, height / width);

            // Keep-aspect fits by the tighter axis so the image covers the screen without
            // distortion.
            if ((worldScreenWidth / width) > (worldScreenHeight / height))
            {
                imgScale.y = worldScreenHeight / height;
                imgScale.x = imgScale.y * scaleRatio.x;
            }
            else
            {
                imgScale.x = worldScreenWidth / width;
                imgScale.y = imgScale.x * scaleRatio.y;
            }
        }
        else
        {
            imgScale.x = worldScreenWidth / width;
            imgScale.y = worldScreenHeight / height;
        }
        transform.localScale = imgScale;
    }
}
