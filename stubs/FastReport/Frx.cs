// Stand-in for the FastReport .NET engine's .frx reader and writer, for its plain subset: each
// object is an element named after its class, its simple properties are attributes, its children
// are child elements; an element named after a property (Dictionary, ReportInfo) fills that object.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace FastReport
{
    internal static class Frx
    {
        const BindingFlags Properties = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(object) || type == typeof(Type) || type == typeof(Font) || type == typeof(Color);
        }

        internal static Base Create(string tag)
        {
            Type type = typeof(Base).Assembly.GetTypes().FirstOrDefault(t => t.Name == tag && typeof(Base).IsAssignableFrom(t));
            if (type == null)
                throw new Exception("Unknown report object: " + tag);
            return (Base)Activator.CreateInstance(type);
        }

        internal static void Read(Base obj, XmlElement element)
        {
            foreach (XmlAttribute a in element.Attributes)
            {
                PropertyInfo p = obj.GetType().GetProperty(a.Name, Properties);
                if (p == null || p.GetSetMethod(true) == null || !IsSimple(p.PropertyType))
                    continue;
                object value = p.PropertyType == typeof(Type) ? Type.GetType(a.Value, true) : p.PropertyType == typeof(object) ? a.Value :
                    TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString(a.Value);
                p.SetValue(obj, value);
            }
            foreach (XmlElement e in element.ChildNodes.OfType<XmlElement>())
            {
                PropertyInfo p = obj.GetType().GetProperty(e.Name, Properties);
                Base child = p != null && typeof(Base).IsAssignableFrom(p.PropertyType) ? (Base)p.GetValue(obj) : Create(e.Name);
                Read(child, e);
                if (p == null)
                    obj.AddChild(child);
            }
        }

        internal static XmlElement Write(XmlDocument doc, Base obj, string tag)
        {
            XmlElement element = doc.CreateElement(tag ?? obj.GetType().Name);
            // Every settable simple property is written, even when it still holds its default,
            // unlike the engine's writer, which writes only the values that differ from those of a
            // new object of the same class.
            foreach (PropertyInfo p in obj.GetType().GetProperties(Properties).Where(p => p.GetIndexParameters().Length == 0))
            {
                object value = p.GetValue(obj);
                if (value is Base)
                    element.AppendChild(Write(doc, (Base)value, p.Name));
                else if (value != null && p.GetSetMethod(true) != null && IsSimple(p.PropertyType))
                    element.SetAttribute(p.Name, ToText(value));
            }
            foreach (Base child in obj.Items)
                element.AppendChild(Write(doc, child, null));
            return element;
        }

        static string ToText(object value)
        {
            Font font = value as Font;
            if (font != null)
                return string.Format(CultureInfo.InvariantCulture, "{0}, {1}pt, style={2}", font.OriginalFontName ?? font.Name, font.SizeInPoints, font.Style);
            if (value is Type)
                return ((Type)value).FullName;
            return value is string ? (string)value : TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
        }
    }
}
