/*
 * Defines the app build configuration as plain data classes that can be read and written both as
 * XML, through the XmlSerializer attributes, and as protobuf, through the
 * ProtoContract/ProtoMember attributes. The section classes derive from XmlSection and add
 * lookups: a hardware device by model, a quality level by device model or by CPU and screen specs,
 * and a package template by platform and id. A package lists bundle imports, and each import is
 * resolved to a bundle definition through the bundles section returned by AppConfig.Get. Protobuf
 * identifies each field by its ProtoMember number, so existing numbers must not be changed or
 * reused for other fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

using ProtoBuf;

/// <summary>
/// In XML, Directories is written as a "Files" element containing one "Directory" child per entry.
/// </summary>
[XmlTypeAttribute("AssetBundle")]
[ProtoContract]
public class XmlAppAssetBundle : XmlAppBundle {
    [ProtoMember(1), XmlArray("Files"), XmlArrayItem("Directory")]
    public XmlAppAssetBundleDirectory[] Directories;
}
[ProtoContract]
public class XmlAppAssetBundleDirectory {
    /// <summary>
    /// The directory path is the element's text, and NoSubdirectories is carried as an attribute on
    /// the same element.
    /// </summary>
    [ProtoMember(1), XmlText]
    public string Directory;

    [ProtoMember(2), XmlAttribute]
    public bool NoSubdirectories;
}

/// <summary>
/// Its ProtoInclude number on XmlAppBundle (1001) must stay distinct from XmlAppAssetBundle's 1000.
/// </summary>
[ProtoContract]
[XmlTypeAttribute("DlcBundle")]
public class XmlAppDlcBundle : XmlAppBundle {
}
[ProtoContract]
public class XmlAppSceneImport {
    [ProtoMember(1), XmlText]
    public string ResourcePath;
    [ProtoMember(2), XmlAttribute("Id")]
    public string SceneId;

    /// <summary>
    /// Returns the last '/' segment of the resource path, so "Scenes/Menu/Main" gives "Main" and a
    /// path without a slash is returned whole. GetResourcePath falls back to SceneId, so at least
    /// one of the two must be set.
    /// </summary>
    public string GetResourceId() {
        string path = this.GetResourcePath();
        int num = path.LastIndexOf('/');
        if (num < 0) {
            return path;
        }
        return path.Substring(num + 1);
    }

    /// <summary>
    /// ResourcePath and SceneId each stand in for the other, so an entry that gives only one of
    /// them uses it for both.
    /// </summary>
    public string GetResourcePath() {
        return (this.ResourcePath ?? this.SceneId);
    }

    public string GetSceneId() {
        return (this.SceneId ?? this.ResourcePath);
    }
}

[ProtoContract(Name="6"),XmlTypeAttribute("AppSectionDependencies")]
public class XmlAppSectionDependencies : XmlSection {
    [ProtoMember(1), XmlArray, XmlArrayItem("Dependency")]
    public string[] Dependencies;

    [ProtoMember(2), XmlArray, XmlArrayItem("AlchemyDependency")]
    public string[] AlchemyDependencies;
}

[ProtoContract(Name="7"),XmlTypeAttribute("AppSectionDeviceHardware")]
public class XmlAppSectionDeviceHardware : XmlSection {
    [ProtoMember(1), XmlArray]
    public XmlHardwareDevice[] Devices;

    /// <summary>
    /// Lowercases both sides before comparing, so "Nexus 7" matches a device stored as "nexus 7".
    /// Returns the first match, or null when no device matches.
    /// </summary>
    public XmlHardwareDevice GetDevice(string model) {
        string s = model;
        model = s.ToLower();
        return System.Linq.Enumerable.FirstOrDefault<XmlHardwareDevice>(System.Linq.Enumerable.Where<XmlHardwareDevice>(Devices, (XmlHardwareDevice d) => d.Model.ToLower().Equals(model)));
    }
}
[XmlTypeAttribute("Device"), ProtoContract]
public class XmlHardwareDevice {
    [ProtoMember(1), XmlAttribute]
    public float Diagonal;
    [ProtoMember(2), XmlAttribute]
    public string Model;
}
[ProtoContract(Name="8"),XmlTypeAttribute("AppSectionDeviceQuality")]
public class XmlAppSectionDeviceQuality : XmlSection {
    [ProtoMember(1), XmlArray]
    public XmlAppQualityByDevice[] Devices;

    [ProtoMember(2), XmlArray]
    public XmlAppQualityBySpecs[] Specs;

    /// <summary>
    /// Returns null when no Devices are configured. Otherwise it returns the Quality of the first
    /// entry whose model matches case-insensitively, or null when none matches.
    /// </summary>
    public XmlAppQuality GetQualityByDevice(string model) {
        if (Devices == null) {
            return null;
        }
        string s = model;
        model = s.ToLower();
        return System.Linq.Enumerable.FirstOrDefault<XmlAppQuality>(System.Linq.Enumerable.Select<XmlAppQualityByDevice, XmlAppQuality>(System.Linq.Enumerable.Where<XmlAppQualityByDevice>(Devices, (XmlAppQualityByDevice d) => d.Model.ToLower().Equals(model)), (XmlAppQualityByDevice d) => d.Quality));
    }

    /// <summary>
    /// Returns null when no Specs are configured. Both branches break on assignment, so the first
    /// matching entry in Specs decides the result and the order of Specs matters.
    /// </summary>
    public XmlAppQuality GetQualityBySpecs(string cpu, int cpufreq, int width, int height) {
        if (this.Specs == null) {
            return null;
        }
        // A spec can match on CPU only if its own pixel area is no larger than the screen's. For
        // example, a 1280x720 spec (921600 pixels) fits a 1920x1080 screen (2073600 pixels).
        int num = width * height;
        XmlAppQuality result = null;
        XmlAppQualityBySpecs[] specs = this.Specs;
        foreach (XmlAppQualityBySpecs xmlAppQualityBySpecs in specs) {
            int num2 = xmlAppQualityBySpecs.Width * xmlAppQualityBySpecs.Height;
            // CPU match is a substring test: a spec with Cpu "Tegra" matches "NVIDIA Tegra 3".
            // When a spec does not match this way, the else branch tries frequency instead, and
            // needs both frequencies to be positive and the spec's CpuFreq to be below the
            // device's, e.g. a spec of 1000 against a device at 1400. The cpu argument must be
            // non-null whenever a spec has a Cpu set.
            if (!string.IsNullOrEmpty(xmlAppQualityBySpecs.Cpu) && cpu.Contains(xmlAppQualityBySpecs.Cpu) && num2 <= num) {
                if (result == null || xmlAppQualityBySpecs.Quality.Level < result.Level) {
                    result = xmlAppQualityBySpecs.Quality;
                    break;
                }
            } else if (xmlAppQualityBySpecs.CpuFreq > 0 && cpufreq > 0 && xmlAppQualityBySpecs.CpuFreq < cpufreq && (result == null || xmlAppQualityBySpecs.Quality.Level > result.Level)) {
                result = xmlAppQualityBySpecs.Quality;
                break;
            }
        }
        return result;
    }
}
[ProtoContract, XmlTypeAttribute("Quality")]
public class XmlAppQuality {
    [ProtoMember(2), XmlAttribute]
    public int Level;
    /// <summary>
    /// The field initializer keeps -1 when the XML omits the attribute, because XmlSerializer only
    /// assigns attributes that are present.
    /// </summary>
    [ProtoMember(1), XmlAttribute]
    public int FpsLimit = -1;
}
[ProtoContract, XmlTypeAttribute("Device")]
public class XmlAppQualityByDevice {
    [ProtoMember(1), XmlAttribute]
    public string Model;
    [ProtoMember(2)]
    public XmlAppQuality Quality;
}
[ProtoContract, XmlTypeAttribute("Spec")]
public class XmlAppQualityBySpecs {
    [ProtoMember(1), XmlAttribute]
    public string Cpu;
    [ProtoMember(2), XmlAttribute]
    public int CpuFreq;
    [ProtoMember(3), XmlAttribute]
    public string Gfx;
    [ProtoMember(4), XmlAttribute]
    public int Height;
    [ProtoMember(5)]
    public XmlAppQuality Quality;
    [ProtoMember(6), XmlAttribute]
    public int Width;
}
[XmlTypeAttribute("AppSectionPackages"),ProtoContract(Name="5")]
public class XmlAppSectionPackages : XmlSection {
    [ProtoMember(1), XmlArray]
    public XmlAppPackage[] Packages;

    /// <summary>
    /// Strips everything from the last dot onward, so "game.android" becomes "game" and "a.b.c"
    /// becomes "a.b". An id with no dot, or with its only dot at index 0, is left unchanged. The
    /// match then requires the build target to be listed in the package's Platforms and the
    /// TemplateId to equal the stripped id.
    /// </summary>
    public XmlAppPackage GetPackageTemplate(MagicBuildTarget buildTarget, string packageId) {
        int num = packageId.LastIndexOf('.');
        if (num > 0) {
            packageId = packageId.Remove(num);
        }
        return System.Linq.Enumerable.FirstOrDefault<XmlAppPackage>(System.Linq.Enumerable.Where<XmlAppPackage>(Packages, (XmlAppPackage p) => ArrayHelper.Contains(p.Platforms, buildTarget) && p.TemplateId.Equals(packageId)));
    }
}
[ProtoContract]
public class XmlAppBundleImport {
    /// <summary>
    /// DEFAULT is not a deploy mode of its own: GetDeployType replaces it with a mode chosen from
    /// the build target.
    /// </summary>
    public enum DeployType {
        DEFAULT,
        PRECACHED,
        ONDEMAND,
        LOCALFILE
    }

    [ProtoMember(1), XmlText]
    public string Id;
    [ProtoMember(2), XmlAttribute("DeployType")]
    public DeployType Type;
    [ProtoMember(3), XmlAttribute("BundleLevel")]
    public int BundleLevel;

    /// <summary>
    /// Looks the bundle up in the bundles section held by AppConfig, using this import's Id.
    /// </summary>
    public XmlAppBundle GetBundle(MagicBuildTarget buildTarget) {
        XmlAppSectionBundles section = AppConfig.Get<XmlAppSectionBundles>();
        return section.GetBundle(buildTarget, this.Id);
    }

    /// <summary>
    /// An explicitly set Type always wins. Otherwise a build target of 0 or WebPlayerStreamed gives
    /// ONDEMAND; StandaloneWindows, StandaloneOSXIntel and StandaloneLinux give LOCALFILE; every
    /// other target gives PRECACHED.
    /// </summary>
    public DeployType GetDeployType(MagicBuildTarget buildTarget) {
        if (this.Type != DeployType.DEFAULT) {
            return this.Type;
        }
        if (buildTarget != 0 && buildTarget != MagicBuildTarget.WebPlayerStreamed) {
            if (buildTarget != MagicBuildTarget.StandaloneWindows && buildTarget != MagicBuildTarget.StandaloneOSXIntel && buildTarget != MagicBuildTarget.StandaloneLinux) {
                return DeployType.PRECACHED;
            }
            return DeployType.LOCALFILE;
        }
        return DeployType.ONDEMAND;
    }
}
[ProtoContract]
public class XmlAppDlcBundleImport {
    [ProtoMember(1), XmlText]
    public string Id;
}
[XmlTypeAttribute("PreprocessorScript"),ProtoContract]
public class XmlAppPreprocessorScript {
    [ProtoMember(1), XmlAttribute]
    public string Args;
    [ProtoMember(2), XmlAttribute]
    public string FileName;
    [ProtoMember(3), XmlArray, XmlArrayItem("Platform")]
    public MagicBuildTarget[] Platforms;
    /// <summary>
    /// Scripts default to Stage.ALL when the attribute is absent. File mappings have no
    /// initializer, so they get the enum's zero value.
    /// </summary>
    [ProtoMember(4), XmlAttribute]
    public BuildConfig.Stage Stage = BuildConfig.Stage.ALL;
}
[XmlTypeAttribute("FileMapping"),ProtoContract]
public class XmlAppFileMapping {
    public enum FileMappingType {
        COPY_AND_CLEAN,
        OVERWRITE_EXISTING,
        PATCH,
        RAWFILE_COPY_AND_CLEAN
    }

    [ProtoMember(1), XmlArray, XmlArrayItem("Platform")]
    public MagicBuildTarget[] Platforms;
    [ProtoMember(2), XmlAttribute]
    public string Reference;
    [ProtoMember(3), XmlAttribute]
    public string Source;
    [ProtoMember(4), XmlAttribute]
    public BuildConfig.Stage Stage;
    [ProtoMember(5), XmlAttribute]
    public string Target;
    [ProtoMember(6), XmlAttribute]
    public FileMappingType Type;
}
[XmlTypeAttribute("Server"),ProtoContract]
public class XmlAppServer {
    [ProtoMember(1), XmlAttribute]
    public ServerType Type;
    [ProtoMember(2), XmlText]
    public string UrlList;
}
[ProtoContract, XmlTypeAttribute("AndroidSettings")]
public class XmlAppAndroidSettings {
    /// <summary>
    /// These fields have no XmlAttribute, so XmlSerializer writes them as child elements of
    /// AndroidSettings.
    /// </summary>
    [ProtoMember(1)]
    public string Keystore;
    [ProtoMember(2)]
    public string KeystoreAlias;
    [ProtoMember(3)]
    public string KeystorePassword;
}
[ProtoContract, XmlTypeAttribute("Preprocessing")]
public class XmlAppPreprocessing {
    [ProtoMember(1), XmlArray]
    public XmlAppFileMapping[] FileMappings;
    [ProtoMember(2), XmlArray, XmlArrayItem("Script")]
    public XmlAppPreprocessorScript[] Scripts;
}
[ProtoContract]
public class XmlBuildConstant {
    public enum ECondition {
        ALWAYS,
        DEVBUILD
    }

    [ProtoMember(1), XmlAttribute]
    public ECondition Condition;
    [ProtoMember(2), XmlAttribute]
    public string Id;
    [ProtoMember(3), XmlAttribute]
    public string Value;
}

[ProtoContract, XmlTypeAttribute("Package")]
public class XmlAppPackage
{
    [ProtoMember(1)]
    public XmlAppAndroidSettings AndroidSettings;

    [ProtoMember(2), XmlArray, XmlArrayItem("BuildConstant")]
    public XmlBuildConstant[] BuildConstants;

    [ProtoMember(3), XmlAttribute]
    public string BundleUrlLiveAndTest;

    [ProtoMember(4), XmlAttribute]
    public string BundleUrlDev;

    [ProtoMember(5), XmlArray, XmlArrayItem("Bundle")]
    public XmlAppBundleImport[] Bundles;

    /// <summary>
    /// Protobuf tag 13 follows tag 12 even though the field is declared earlier. Add any new member
    /// with the next unused number.
    /// </summary>
    [ProtoMember(13), XmlArray, XmlArrayItem("DlcBundle")]
    public XmlAppDlcBundleImport[] DlcBundles;

    [ProtoMember(6)]
    public XmlGameSettingsBase GameSettings;

    [ProtoMember(7), XmlArray, XmlArrayItem("Platform")]
    public MagicBuildTarget[] Platforms;

    [ProtoMember(8)]
    public XmlAppPreprocessing Preprocessing;

    [ProtoMember(9)]
    public string ProductIdentifier;

    [ProtoMember(10)]
    public string ProductName;

    [ProtoMember(11), XmlArray, XmlArrayItem("Scene")]
    public XmlAppSceneImport[] Scenes;

    [ProtoMember(12), XmlArray, XmlArrayItem("Server")]
    public XmlAppServer[] Servers;

    /// <summary>
    /// Reads GameSettings.PackageId, so GameSettings must be set on every package that
    /// GetPackageTemplate scans.
    /// </summary>
    public string TemplateId {
        get {
            return this.GameSettings.PackageId;
        }
    }

    /// <summary>
    /// Keeps imports whose resolved deploy type passes the predicate and whose BundleLevel is at
    /// most bundleLevel; with bundleLevel 1, levels 0 and 1 are kept and level 2 is dropped. An id
    /// missing from the bundles section is logged and skipped, so the result holds only defined
    /// bundles, in import order. The result is an empty list when Bundles is null.
    /// </summary>
    public IEnumerable<XmlAppBundle> GetBundles(MagicBuildTarget buildTarget, Predicate<XmlAppBundleImport.DeployType> predicate, int bundleLevel) {
        List<XmlAppBundle> result = new List<XmlAppBundle>();
        if (this.Bundles == null) {
            return result;
        }
        XmlAppSectionBundles section = AppConfig.Get<XmlAppSectionBundles>();
        foreach (XmlAppBundleImport bundleImport in System.Linq.Enumerable.Where<XmlAppBundleImport>(this.Bundles, (XmlAppBundleImport bi) => predicate(bi.GetDeployType(buildTarget)) && bi.BundleLevel <= bundleLevel)) {
            XmlAppBundle bundle = section.GetBundle(buildTarget, bundleImport.Id);
            if (bundle == null) {
                BuildLog.LogError(LogCat.BUILD, "bundle " + bundleImport.Id + " not defined in SectionBundles", null);
            } else {
                result.Add(bundle);
            }
        }
        return result;
    }
}
[ProtoContract]
public class XmlGameSettingsBase {
    [ProtoMember(1), XmlArray, XmlArrayItem("Edition")]
    public string[] Editions;
    [ProtoMember(2), XmlAttribute]
    public string PackageId;
    [ProtoMember(3), XmlAttribute]
    public string GameId;

    /// <summary>
    /// A default edition exists only when exactly one is listed: ["Full"] gives "Full", while null,
    /// an empty array or ["Free","Full"] give null.
    /// </summary>
    public string GetDefaultEdition() {
        if (this.Editions == null || this.Editions.Length != 1) {
            return null;
        }
        return this.Editions[0];
    }
}
