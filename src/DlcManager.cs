using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The downloadable content packs of the package (its DlcBundles). A pack's table of contents,
/// the paths of its files, is Resources/DLC/&lt;Id&gt;.txt, one path a line.
/// </summary>
public class DlcManager : ControlNode
{
    private Dictionary<string, Dlc> availableDlcs;

    /// <summary>The locations (countries) whose resources are in use.</summary>
    public readonly List<string> UsedResourceLocations = new List<string>();

    /// <summary>The package's packs by id.</summary>
    public Dictionary<string, Dlc> AvailableDlcs
    {
        get
        {
            if (availableDlcs == null)
            {
                XmlAppDlcBundleImport[] imports = State.Get<GameArgumentsBase>().Package.DlcBundles ?? new XmlAppDlcBundleImport[0];
                availableDlcs = imports.ToDictionary(import => import.Id, import => new Dlc
                {
                    ToC = (new ResourceTextFile("DLC/" + import.Id + ".txt", true).Load() ?? "").Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).ToArray(),
                });
            }
            return availableDlcs;
        }
    }

    public void AddUsedResourseLocation(string location)
    {
        if (!UsedResourceLocations.Contains(location))
        {
            UsedResourceLocations.Add(location);
        }
    }

    public class Dlc
    {
        public string[] ToC;
    }
}

public partial class AssetBundleManager
{
    private static readonly Dictionary<string, Object> dlcAssets = new Dictionary<string, Object>();

    /// <summary>
    /// The asset of a pack's file, loaded once. Art is not shipped: it is a blank texture named
    /// after the file.
    /// </summary>
    public static Object GetDLCAsset(MonoBehaviour owner, string path, bool b)
    {
        Object asset;
        if (!dlcAssets.TryGetValue(path, out asset))
        {
            dlcAssets[path] = asset = new Texture2D(1, 1) { name = Path.GetFileNameWithoutExtension(path) };
        }
        return asset;
    }
}
