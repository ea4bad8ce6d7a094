using UnityEngine;
using DG.Tweening;

/// <summary>
/// Sits on a machine bundle's _INIT_PREFAB: backgrounds, music, reel timing and layout that
/// AssetBundleInitializer copies onto the machine. Timing values of 0 keep the machine's own.
/// </summary>
public class ASBInitData : MonoBehaviour
{
    // Backgrounds and music
    public Sprite CageBackground;
    public Sprite LandscapeBackground;
    public Sprite PortraitBackground;
    public AudioClip BackgroundMusic;
    public float MusicVolume = 1f;
    public AudioClip FreespinMusic;
    public float FreespinMusicVolume = 1f;

    // Reel timing
    public float SpinTime;
    public float ExtraSpinTimePerReel;
    public float SpinSpeed;
    public float EaseOutTime;
    public Ease ReelEase;
    public int numEdgeSymbols;

    // Reel layout
    public float HorizontalPaddingPercent;
    public float VerticalPaddingPercent;
    public float BottomFrameSpacing;

    // Cage layout (AutoResize)
    public float frameHeight;
    public float leftMarginLandscape;
    public float rightMarginLandscape;
    public float topMarginLandscape;
    public float bottomMarginLandscape;
    public float magicX = 0.07f;
    public float magicY = -1.28f;
    public float portraitOffsetX;
    public float portraitOffsetY;
    public float landscapeOffsetX;
    public float landscapeOffsetY;

    public Gradient particlesGradient;
}
