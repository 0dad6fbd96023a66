/*
 * Swaps the main textures of scene materials for ad textures taken from DLC packs. A call gathers
 * every Renderer in the scene. It then walks the ad groups in Settings.Ads and looks up each
 * texture file in the table of contents of the second pack, then the first. Found assets go into a
 * map keyed by file name without extension. Each renderer whose shared material's main texture
 * name matches a key with a non-null texture gets a copy of that material with the texture
 * replaced. It runs on Awake when AutoSwitchOnAwake is set, or through the static methods.
 */
using UnityEngine;

using System.IO;
using System.Collections.Generic;
using System.Linq;

public class AdMaterialSwitcher : MagicBehaviour
{
    /// <summary>
    /// Pack key that the one-argument overload passes as the first, fallback pack.
    /// </summary>
    public const string DLC_ADS = "Ads";

    public bool AutoSwitchOnAwake;

    public override void Awake()
    {
        base.Awake();
        // The component switches on its own only when this flag is set; otherwise callers use the
        // static methods.
        if (AutoSwitchOnAwake)
        {
            SwitchMaterialsForAds(this);
        }
    }

    // switch materials
    public static void SwitchMaterialsForAds(MagicBehaviour source)
    {
        SwitchMaterialsForAds(source, DLC_ADS, null);
    }

    /// <summary>
    /// first is the fallback pack and second the preferred one; either may be null.
    /// </summary>
    public static void SwitchMaterialsForAds(MagicBehaviour source,
                                             string first, string second)
    {
        Log.Debug(LogCat.DIGA, "Switching materials for ads...");
        var components = FindObjectsOfType(typeof(Renderer)) as Renderer[];

        if (components == null)
        {
            return;
        }

        var adsList = Settings.Ads;
        var replacements = new Dictionary<string, Texture>();

        // Without either pack there is nothing to swap.
        if (!Magic_Application.DlcManager.AvailableDlcs.ContainsKey(first ?? string.Empty)
            && !Magic_Application.DlcManager.AvailableDlcs.ContainsKey(second ?? string.Empty))
        {
            return;
        }

        // A pack that is named but not available yields a null list, which IsToCInList treats as
        // containing nothing.
        var firstToc = !string.IsNullOrEmpty(first) && Magic_Application.DlcManager.AvailableDlcs.ContainsKey(first) ? 
                            Magic_Application.DlcManager.AvailableDlcs[first].ToC.ToList() : null;
        var secondToc = !string.IsNullOrEmpty(second) && Magic_Application.DlcManager.AvailableDlcs.ContainsKey(second) ? 
                            Magic_Application.DlcManager.AvailableDlcs[second].ToC.ToList() : null;

        foreach (var item in adsList.AdGroups)
        {
            Log.Debug(LogCat.DIGA, item.TextureFileResource);
            // Example: "Textures/banner01.png" gives key "banner01" and toc "banner01.png"; the
            // key is later compared with the name of a material's main texture.
            var key = Path.GetFileNameWithoutExtension(item.TextureFileResource) ?? string.Empty;
            var toc = Path.GetFileName(item.TextureFileResource);

            if (replacements.ContainsKey(key))
            {
                // skip textures we already have
                continue;
            }

            string tocFileName;

            Texture texture;

            // The second pack is tried first, so it wins when both list the file; with the default
            // call the path checked in the first pack is "DLC/Ads/banner01.png".
            if (IsToCInList(secondToc, tocFileName = "DLC/" + second + "/" + toc))
            {
                var result = AssetBundleManager.GetDLCAsset(source, tocFileName, false);
                Log.Debug(LogCat.DIGA, "Trackspecific DLC found: " + tocFileName + " = " + result);
                texture = result as Texture;
                // A non-texture asset is still added as null, which blocks later duplicates of
                // that key; matching renderers then keep their material.
                replacements.Add(key, texture);
            }
            else if (IsToCInList(firstToc, tocFileName = "DLC/" + first + "/" + toc))
            {
                var result = AssetBundleManager.GetDLCAsset(source, tocFileName, false);
                Log.Debug(LogCat.DIGA, "Default DLC found: " + tocFileName + " = " + result);
                texture = result as Texture;
                replacements.Add(key, texture);
            }
            else
            {
                // tocFileName here holds the first-pack path from the last attempted lookup.
                Log.Warning(LogCat.DIGA, "DLC bundle texture for ad not found: " + tocFileName);
            }
        }

        // Maps each original shared material to its single copy, so renderers that share a
        // material also share the replacement instead of each cloning it.
        var createdMaterials = new Dictionary<Material, Material>();
        foreach (var renderer in components)
        {
            if (renderer.sharedMaterial == null || renderer.sharedMaterial.mainTexture == null)
            {
                continue;
            }

            Texture replacement;
            if (replacements.TryGetValue(renderer.sharedMaterial.mainTexture.name, out replacement) && replacement != null)
            {
                Material newMaterial;
                if (!createdMaterials.TryGetValue(renderer.sharedMaterial, out newMaterial))
                {
                    // The copy is made from the original, which is left unchanged for renderers
                    // whose texture has no replacement.
                    createdMaterials[renderer.sharedMaterial] = newMaterial = new Material(renderer.sharedMaterial);
                    newMaterial.mainTexture = replacement;
                }

                renderer.sharedMaterial = newMaterial;
                Log.Debug(LogCat.DIGA, "Replacing: " + renderer.sharedMaterial.mainTexture.name);
            }
        }
    }

    /// <summary>
    /// A null list counts as not containing the item.
    /// </summary>
    public static bool IsToCInList(List<string> list, string item)
    {
        return list != null && list.Contains(item);
    }
}
