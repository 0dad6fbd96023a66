/// <summary>
/// The arguments of the running game: its package (the template for the build target and the
/// package id settings), the package's game settings and the current edition, and the edition's
/// track lookups.
/// </summary>
public partial class GameArgumentsBase : ControlNode
{
    private XmlAppEdition edition;

    public XmlAppPackage Package
    {
        get { return AppConfig.Get<XmlAppSectionPackages>().GetPackageTemplate(GameEnvironment.BuildTarget, GameEnvironment.PackageId); }
    }

    public XmlGameSettingsBase GameSettings
    {
        get { return Package.GameSettings; }
    }

    /// <summary>The package's default edition unless another one is set.</summary>
    public XmlAppEdition Edition
    {
        get { return edition ?? AppConfig.Get<XmlAppSectionEditions>().GetEdition(GameSettings.GetDefaultEdition()); }
        set { edition = value; }
    }

    /// <summary>The id of the edition's track of that name, or -1.</summary>
    public int GetTrackIdByName(string name)
    {
        XmlAppTrack track = Edition.GetTrack(name);
        return track != null ? track.Id : -1;
    }

    /// <summary>The name of the edition's track with that id, or null.</summary>
    public string GetTrackNameById(int id)
    {
        return Edition.GetTracks().Find(t => t.Id == id)?.Name;
    }
}

/// <summary>The build's view of the arguments: revision, game and package template ids.</summary>
public class ApplicationArguments : ControlNode
{
    public XmlAppPackage Package
    {
        get { return State.Get<GameArgumentsBase>().Package; }
    }

    public BuildInfo BuildInfo
    {
        get { return new BuildInfo { SvnRevision = GameEnvironment.Revision }; }
    }

    public string GameId
    {
        get { return Package.GameSettings.GameId; }
    }

    public string PackageTemplateId
    {
        get { return Package.TemplateId; }
    }
}

public class BuildInfo
{
    public string SvnRevision;
}
