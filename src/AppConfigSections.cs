using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// The app config: its sections, read from AppConfig.xml (the root holds one element per section,
/// named after the section's XmlType). The update manager loads the server's copy; until then
/// the copy shipped in Resources is read.
/// </summary>
public static class AppConfig
{
    public const string FileName = "AppConfig.xml";

    private static List<object> sections;

    /// <summary>Replaces the config with the given XML; throws if it cannot be read.</summary>
    public static void Load(string xml)
    {
        sections = XElement.Parse(xml).Elements().Select(element => XmlTools.Read(element, null)).ToList();
    }

    /// <summary>The first section of type T, or null.</summary>
    public static T Get<T>() where T : class
    {
        if (sections == null)
        {
            Load(new ResourceTextFile(FileName, false).Load());
        }
        return sections.OfType<T>().FirstOrDefault();
    }
}

namespace E
{
    public static partial class EO
    {
        public static T B<T>() where T : class
        {
            return AppConfig.Get<T>();
        }
    }
}
