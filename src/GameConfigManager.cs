using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Magic.Game.Common.User;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;

/// <summary>
/// Keeps a saved config: loaded on first use from &lt;name&gt;.bin under persistentDataPath (protobuf),
/// or, before the first save, from the default Resources/&lt;name&gt;.xml, else a new one. The name is
/// the type's name without "Xml". Each save broadcasts an Event.
/// </summary>
public abstract class GameConfigManager<T> : ControlNode where T : XmlSection, new()
{
    private T config;

    // A subclass of the config that its XML names by xsi:type is saved as a protobuf sub-type of it.
    static GameConfigManager()
    {
        foreach (System.Type type in XmlTools.DynamicTypes)
        {
            if (type.BaseType == typeof(T))
            {
                RuntimeTypeModel.Default[typeof(T)].AddSubType(100, type);
            }
        }
    }

    /// <summary>The message broadcast after the config was saved.</summary>
    public class Event
    {
    }

    public T Config
    {
        get { return config ?? (config = Load()); }
    }

    protected virtual string ConfigName
    {
        get { return typeof(T).Name.StartsWith("Xml") ? typeof(T).Name.Substring(3) : typeof(T).Name; }
    }

    private string SavePath
    {
        get { return Path.Combine(Application.persistentDataPath, ConfigName + ".bin"); }
    }

    private T Load()
    {
        if (File.Exists(SavePath))
        {
            using (FileStream stream = File.OpenRead(SavePath))
            {
                return Serializer.Deserialize<T>(stream);
            }
        }
        string text = new ResourceTextFile(ConfigName + ".xml", true).Load();
        return text != null ? (T)XmlTools.LoadXmlFromString(text, typeof(T), false, null) : new T();
    }

    public void SaveConfig()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        using (FileStream stream = File.Create(SavePath))
        {
            Serializer.Serialize(stream, Config);
        }
        Broadcast(new Event(), true);
    }

    // What changed since the last save is kept when the application quits.
    private void OnApplicationQuit()
    {
        if (config != null)
        {
            SaveConfig();
        }
    }

    public void SaveLocal()
    {
        SaveConfig();
    }

    public void SaveOfflineProfilesToXml()
    {
        SaveConfig();
    }
}

/// <summary>The player's settings and small records of this device.</summary>
public class UserConfigManager : GameConfigManager<XmlGameUserConfig>
{
    static UserConfigManager()
    {
        RuntimeTypeModel.Default[typeof(XmlUserConfig)].AddSubType(100, typeof(XmlGameUserConfig));
    }

    public void Save()
    {
        SaveConfig();
    }
}

// UserConfigManager adds this sub-type to protobuf's model of XmlUserConfig.
#pragma warning disable PBN0013
[XmlType("GameUserConfig")]
[ProtoContract]
public class XmlGameUserConfig : XmlUserConfig
{
    [XmlAttribute]
    [ProtoMember(1)]
    public bool AcceptedLicense;

    [XmlAttribute]
    [ProtoMember(2)]
    public bool LocationChosen;

    [ProtoMember(3)]
    public List<string> SeenLoadingHints = new List<string>();

    [XmlAttribute]
    [ProtoMember(4)]
    public string LastLoadingHint;
}
#pragma warning restore PBN0013

/// <summary>Small saved values by key (kept in the engine's PlayerPrefs).</summary>
public class XmlPrefs
{
    public string Get(string key)
    {
        return PlayerPrefs.GetString(key, null);
    }

    public void Put(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
        PlayerPrefs.Save();
    }
}
