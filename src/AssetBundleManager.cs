/// <summary>Loads the scenes and assets of the package's bundles.</summary>
public partial class AssetBundleManager : ControlNode
{
    /// <summary>The scene of the package that is loaded now, if any.</summary>
    public XmlAppSceneImport CurrentlyLoadedScene;
}
