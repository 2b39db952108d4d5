/*
 * Converts objects to and from XML strings with a caller-chosen root element name. Both directions
 * share one cache of XmlSerializer instances. Output is tab-indented and carries no namespace
 * declarations.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace BeCalc.Serialization;

public static class XmlHelper
{
    /// <summary>
    /// Keyed by type and root name because each serializer is bound to one root. The framework
    /// doesn't cache serializers built with an XmlRootAttribute, so reuse avoids regenerating them.
    /// </summary>
    private static readonly ConcurrentDictionary<(System.Type, string), XmlSerializer> Serializers = new();

    private static XmlSerializer GetSerializer(System.Type type, string rootName)
    {
        return Serializers.GetOrAdd((type, rootName), k => new XmlSerializer(k.Item1, new XmlRootAttribute(k.Item2)));
    }

    /// <summary>
    /// Serialize with root element name and UTF-8.
    /// </summary>
    public static string SerializeObjectToString(object obj, string rootName, bool omitXmlDeclaration = false)
    {
        var settings = new XmlWriterSettings
        {
            Indent = true,
            IndentChars = "\t",
            OmitXmlDeclaration = omitXmlDeclaration,
            Encoding = System.Text.Encoding.UTF8
        };

        var ser = GetSerializer(obj.GetType(), rootName);
        var ns = new XmlSerializerNamespaces();
        // An empty prefix mapping suppresses the default xsi/xsd namespace attributes on the root.
        ns.Add("", "");

        // The Encoding setting can't change a string writer's encoding, so this writer makes the
        // declaration say utf-8.
        using var sw = new Utf8StringWriter();
        using var writer = XmlWriter.Create(sw, settings);
        ser.Serialize(writer, obj, ns);
        // Flush before reading the string, since the writer is disposed only when the method
        // returns.
        writer.Flush();
        return sw.ToString();
    }

    /// <summary>
    /// Deserialize into object with root name.
    /// </summary>
    public static T LoadObjectFromXmlString<T>(string contents, string rootName)
    {
        using var sr = new StringReader(contents);
        var ser = GetSerializer(typeof(T), rootName);
        // The document's root element must match rootName, or Deserialize throws
        // InvalidOperationException.
        return (T)ser.Deserialize(sr)!;
    }
}
