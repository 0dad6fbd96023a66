public partial class GameArgumentsBase
{
    public XmlAppEdition GetAppEdition()
    {
        return Edition;
    }

    /// <summary>The asset bundle of the track with that id: its name in lower case ("" if unknown).</summary>
    public string GetTrackIdAssetBundle(int trackId)
    {
        return GetTrackNameById(trackId)?.ToLowerInvariant() ?? string.Empty;
    }
}
