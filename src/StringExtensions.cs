using System;

public static class StringExtensions
{
    /// <summary>The number the text gives in the radix (2, 8, 10 or 16), else the default.</summary>
    public static int To(this string s, int defaultValue, int radix)
    {
        try
        {
            return string.IsNullOrEmpty(s) ? defaultValue : Convert.ToInt32(s, radix);
        }
        catch (Exception exception) when (exception is FormatException || exception is OverflowException || exception is ArgumentException)
        {
            return defaultValue;
        }
    }
}
