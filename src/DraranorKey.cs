using System;

/// <summary>
/// Reads texts signed with the app's key (the cloud config, the bundle list). A signed text is the
/// data followed by one last line holding the base64 signature of that data.
/// </summary>
public static class DraranorKey
{
    /// <summary>
    /// The data without its signature line, or null when the text is unsigned or its signature
    /// does not verify against AppKey. A malformed signature counts as not verified.
    /// </summary>
    public static string GetVerifiedString(string signedText)
    {
        if (string.IsNullOrEmpty(signedText))
        {
            return null;
        }

        string text = signedText.TrimEnd('\r', '\n');
        int split = text.LastIndexOf('\n');
        if (split <= 0)
        {
            return null;
        }

        string data = text.Substring(0, split).TrimEnd('\r');
        string signature = text.Substring(split + 1).Trim();
        try
        {
            return AppKey.Verify(data, signature) ? data : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
