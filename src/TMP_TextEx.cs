using TMPro;

/// <summary>
/// Text helpers for TMP fields filled from user or server data.
/// </summary>
public static class TMP_TextEx
{
    /// <summary>
    /// Sets the text; a missing value shows as empty.
    /// </summary>
    public static void SetTextEx(this TMP_Text text, string value)
    {
        if (text == null)
        {
            return;
        }
        text.text = value ?? string.Empty;
    }

    public static void SetTextEx(this TMP_InputField field, string value)
    {
        if (field == null)
        {
            return;
        }
        field.text = value ?? string.Empty;
    }
}
