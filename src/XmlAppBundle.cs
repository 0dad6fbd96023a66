using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>A bundle of assets or downloadable content, for the listed build targets.</summary>
[XmlType("Bundle")]
[ProtoContract]
[ProtoInclude(1000, typeof(XmlAppAssetBundle))]
[ProtoInclude(1001, typeof(XmlAppDlcBundle))]
public class XmlAppBundle
{
    [XmlAttribute]
    [ProtoMember(1)]
    public string Id;

    /// <summary>Targets the bundle is built for; none means every target.</summary>
    [XmlArray]
    [XmlArrayItem("Platform")]
    [ProtoMember(2)]
    public MagicBuildTarget[] Platforms;
}

[XmlType("AppSectionBundles")]
[ProtoContract(Name = "3")]
public class XmlAppSectionBundles : XmlSection
{
    [XmlArray]
    [XmlArrayItem(typeof(XmlAppAssetBundle))]
    [XmlArrayItem(typeof(XmlAppDlcBundle))]
    [ProtoMember(1)]
    public XmlAppBundle[] Bundles;

    /// <summary>The bundle with that id built for the target, or null.</summary>
    public XmlAppBundle GetBundle(MagicBuildTarget buildTarget, string id)
    {
        return Bundles?.FirstOrDefault(b => b.Id == id && (b.Platforms == null || b.Platforms.Length == 0 || ArrayHelper.Contains(b.Platforms, buildTarget)));
    }
}

[XmlDynamicType]
[XmlType("GameSettings")]
public class XmlGameSettings : XmlGameSettingsBase
{
    /// <summary>Comma-separated country codes the game may be played in; empty allows all.</summary>
    [XmlAttribute]
    public string RestrictedCountries;
}
