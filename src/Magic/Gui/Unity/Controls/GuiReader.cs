using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// Reads a layout, Resources/Gui/&lt;name&gt;.xml: each element is a control type with an Id,
    /// an Area "x,y,width,height", an optional Text (a key of the string table, or the text itself),
    /// and (in a Canvas) child controls. The owner's public fields of control types are bound to the
    /// controls of the same Id.
    /// </summary>
    public static class GuiReader
    {
        /// <summary>Builds the layout and binds the owner's fields; a missing field is an error unless marked [OptionalField].</summary>
        public static Control Read(State owner, string name, object arg)
        {
            Control root = Build(XDocument.Load(Path.Combine(ResourceTextFile.Folder, "Gui", name + ".xml")).Root);
            Control[] controls = root.GetAllControlsByType<Control>().Prepend(root).ToArray();
            foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => typeof(Control).IsAssignableFrom(f.FieldType)))
            {
                Control control = controls.FirstOrDefault(c => c.Id == field.Name && field.FieldType.IsInstanceOfType(c));
                if (control == null && !field.IsDefined(typeof(OptionalFieldAttribute)))
                {
                    throw new InvalidDataException("Layout " + name + " has no " + field.FieldType.Name + " " + field.Name + " for " + owner.GetType().Name);
                }
                field.SetValue(owner, control);
            }
            return root;
        }

        public static Control ReadGui(State owner, string name, object arg)
        {
            return Read(owner, name, arg);
        }

        public static Control GetRootControl(State owner, string name)
        {
            return Read(owner, name, null);
        }

        private static Control Build(XElement element)
        {
            System.Type type = typeof(Control).Assembly.GetType(typeof(Control).Namespace + "." + element.Name.LocalName);
            if (type == null || !typeof(Control).IsAssignableFrom(type))
            {
                throw new InvalidDataException("No control type " + element.Name.LocalName);
            }
            Control control = (Control)Activator.CreateInstance(type);
            control.Id = (string)element.Attribute("Id");
            string text = (string)element.Attribute("Text");
            control.Text = text == null ? null : InternationalManager.GetString(text);
            float[] area = ((string)element.Attribute("Area") ?? "0,0,0,0").Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            control.area = control.initialArea = new Rect(area[0], area[1], area[2], area[3]);
            foreach (XElement child in element.Elements())
            {
                ((Canvas)control).AddChild(Build(child));
            }
            return control;
        }
    }
}
