// Stand-in for the asset bundles: art is not shipped, so a loaded asset is a blank placeholder
// texture named after its file, and no bundle is held that could be released.
using System.IO;
using UnityEngine;

public partial class AssetBundleManager
{
    /// <summary>The asset at the path below the bundles, loaded for the owner.</summary>
    public static Object Load(MonoBehaviour owner, string path, bool b)
    {
        return new Texture2D(1, 1) { name = Path.GetFileName(path) };
    }

    public static Object LoadAsset(MonoBehaviour owner, string path, bool b) { return Load(owner, path, b); }

    /// <summary>Releases the bundles no owner uses any more; the placeholders hold none.</summary>
    public static void RemoveUnusedAssetBundles()
    {
    }
}
