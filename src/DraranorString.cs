using System;

/// <summary>
/// Ordinal string tests. Unlike the default culture-aware comparisons they give the same answer on
/// every device language and cost less. A null string matches nothing but null.
/// </summary>
public static class DraranorString
{
    public static bool Compare(string a, string b)
    {
        return string.Equals(a, b, StringComparison.Ordinal);
    }

    public static bool StartsWith(string text, string prefix)
    {
        return text != null && prefix != null && text.StartsWith(prefix, StringComparison.Ordinal);
    }

    public static bool EndsWith(string text, string suffix)
    {
        return text != null && suffix != null && text.EndsWith(suffix, StringComparison.Ordinal);
    }
}
