using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

/// <summary>Base of the config sections and saved configs.</summary>
public class XmlSection
{
}

/// <summary>Marks a subclass that XML may name with xsi:type in place of its base.</summary>
[AttributeUsage(AttributeTargets.Class)]
public class XmlDynamicTypeAttribute : Attribute
{
}

public static class XmlTools
{
    private static readonly Dictionary<string, XmlSerializer> serializers = new Dictionary<string, XmlSerializer>();

    private static Type[] dynamicTypes;

    /// <summary>
    /// Reads XML into the given type, or, with none given, into the type whose class or XmlType name
    /// is the root element's name. With logErrors a failure is logged and gives null; else it throws.
    /// </summary>
    public static object LoadXmlFromString(string xml, Type type, bool logErrors, Type[] extraTypes)
    {
        try
        {
            return Read(XElement.Parse(xml), type);
        }
        catch (Exception exception) when (logErrors)
        {
            Log.Error(LogCat.GENERAL, "could not read xml", exception);
            return null;
        }
    }

    internal static object Read(XElement element, Type type)
    {
        string root = element.Name.LocalName;
        type = type ?? FindType(root);
        if (type == null)
        {
            throw new InvalidOperationException("no type for xml element " + root);
        }
        string key = type.FullName + "/" + root;
        if (!serializers.TryGetValue(key, out XmlSerializer serializer))
        {
            serializers[key] = serializer = new XmlSerializer(type, null, DynamicTypes, new XmlRootAttribute(root), null);
        }
        using (System.Xml.XmlReader reader = element.CreateReader())
        {
            return serializer.Deserialize(reader);
        }
    }

    internal static Type[] DynamicTypes
    {
        get { return dynamicTypes ?? (dynamicTypes = typeof(XmlTools).Assembly.GetTypes().Where(t => t.IsDefined(typeof(XmlDynamicTypeAttribute), false)).ToArray()); }
    }

    internal static Type FindType(string name)
    {
        Type[] types = typeof(XmlTools).Assembly.GetTypes();
        return types.FirstOrDefault(t => t.Name == name) ?? types.FirstOrDefault(t => t.GetCustomAttribute<XmlTypeAttribute>(false)?.TypeName == name);
    }
}

/// <summary>
/// A text file of the game's resources (Unity's Assets/Resources), shipped beside the program in
/// its Resources folder.
/// </summary>
public class ResourceTextFile
{
    private readonly string path;

    private readonly bool optional;

    /// <param name="path">"Assets/Resources/name.ext", or the name below Resources.</param>
    /// <param name="optional">A missing optional file gives null without an error.</param>
    public ResourceTextFile(string path, bool optional)
    {
        const string prefix = "Assets/Resources/";
        this.path = Path.Combine(Folder, path.StartsWith(prefix) ? path.Substring(prefix.Length) : path);
        this.optional = optional;
    }

    public static string Folder
    {
        get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
    }

    public string Load()
    {
        if (File.Exists(path))
        {
            return File.ReadAllText(path);
        }
        if (!optional)
        {
            Log.Error(LogCat.GENERAL, "missing resource " + path);
        }
        return null;
    }
}

public static class ArrayHelper
{
    public static bool Contains<T>(T[] array, T item)
    {
        return array != null && Array.IndexOf(array, item) >= 0;
    }
}
