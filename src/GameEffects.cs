using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Helpers that change only the alpha channel and keep the RGB colour.
/// </summary>
public sealed class GameEffects
{
  /// <summary>
  /// Set alpha on specified image
  /// </summary>
  /// <param name="image">Image.</param>
  /// <param name="alpha">Alpha.</param>
  public static void changeAlpha(Image image, float alpha)
  {
    // Color is a struct, so the copy is edited and then assigned back; editing image.color.a
    // directly will not compile.
    Color newColor = image.color;
    newColor.a = alpha;
    image.color = newColor;
  }

  /// <summary>
  /// Set alpha on specified RawImage
  /// </summary>
  /// <param name="image">Raw image.</param>
  /// <param name="alpha">Alpha.</param>
  public static void changeAlpha(RawImage image, float alpha)
  {
    Color newColor = image.color;
    newColor.a = alpha;
    image.color = newColor;
  }

  public static void changeAlpha(TMP_Text image, float alpha)
  {
    Color newColor = image.color;
    newColor.a = alpha;
    image.color = newColor;
  }
}
