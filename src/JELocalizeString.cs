using System;

/// <summary>
/// A text shown to the player, as set in the inspector.
/// </summary>
[Serializable]
public class JELocalizeString
{
    public string text = string.Empty;

    public string GetText()
    {
        return text;
    }

    /// <summary>The text, so the string can be written where text is wanted.</summary>
    public override string ToString()
    {
        return GetText();
    }
}
