using System.Globalization;

/// <summary>Cultures for showing dates and numbers.</summary>
public static class International
{
    /// <summary>
    /// The culture of the language in the country of the given culture or country: "en-US" (or
    /// "US") and "de" give "de-US". When that is unknown, the language's culture; else the invariant one.
    /// </summary>
    public static CultureInfo GetCultureInfo(string edition, string language)
    {
        string country = edition.Substring(edition.LastIndexOf('-') + 1);
        foreach (string name in new[] { language + "-" + country, language })
        {
            try
            {
                return CultureInfo.GetCultureInfo(name);
            }
            catch (CultureNotFoundException)
            {
            }
        }
        return CultureInfo.InvariantCulture;
    }
}

public static class CultureInfoFactoryMethod
{
    public static CultureInfo CreateCultureInfo(string country, string language) { return International.GetCultureInfo(country, language); }
}
