// AdManager is a stand-in for the ad service, which is not rebuilt: it only keeps the override
// paths that StateCheckAdOverride sets. The ad settings below it are the game's own.
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>The ad setup: the original and override paths of the ads, kept for the ad code.</summary>
public static class AdManager
{
    public static string PathOriginal { get; private set; }

    public static string PathOverride { get; private set; }

    /// <summary>Null for both clears the override.</summary>
    public static void SetupOverrides(string pathOriginal, string pathOverride)
    {
        PathOriginal = pathOriginal;
        PathOverride = pathOverride;
    }
}

/// <summary>The game's settings read from its resources.</summary>
public static class Settings
{
    private static XmlAds ads;

    /// <summary>The ads, Resources/Ads.xml.</summary>
    public static XmlAds Ads
    {
        get { return ads ?? (ads = (XmlAds)XmlTools.LoadXmlFromString(new ResourceTextFile("Ads.xml", false).Load(), typeof(XmlAds), false, null)); }
    }
}

[XmlType("Ads")]
public class XmlAds
{
    [XmlArray, XmlArrayItem("AdGroup")]
    public List<XmlAdGroup> AdGroups;
}

public class XmlAdGroup
{
    /// <summary>The ad's texture below Resources, e.g. "Ads/Banner.png".</summary>
    [XmlAttribute]
    public string TextureFileResource;
}
