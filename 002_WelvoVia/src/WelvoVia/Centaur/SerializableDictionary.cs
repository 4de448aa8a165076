/*
 * Stores dictionary entries as XML through IXmlSerializable, so XmlSerializer can handle a type it
 * otherwise cannot. WriteXml writes only the item elements, because the caller's serializer writes
 * the wrapping element. ReadXml must therefore step into that wrapper, read items until its end
 * tag, and then step past it. Keys and values go through their own XmlSerializer, so each one sits
 * inside its type's root element, e.g. <key><string>a</string></key>.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// A dictionary that XmlSerializer can write and read: one item element per entry, holding a
/// key and a value element. In the global namespace, since Centaur and the configuration tool
/// name it without a using of their own.
/// </summary>
[XmlRoot("dictionary")]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
{
    public SerializableDictionary()
    {
    }

    public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
    {
    }

    public XmlSchema GetSchema()
    {
        // Returning null is what the IXmlSerializable contract expects when no schema is provided.
        return null;
    }

    public void ReadXml(XmlReader reader)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
        // An empty wrapper such as <dictionary/> has no end tag, so after Read there is nothing
        // more of it to consume.
        bool wasEmpty = reader.IsEmptyElement;
        reader.Read();
        if (wasEmpty)
        {
            return;
        }

        // Each pass consumes one whole item, so the loop stops at the wrapper's end tag.
        while (reader.NodeType != XmlNodeType.EndElement)
        {
            reader.ReadStartElement("item");
            reader.ReadStartElement("key");
            TKey key = (TKey)keySerializer.Deserialize(reader);
            reader.ReadEndElement();
            reader.ReadStartElement("value");
            TValue value = (TValue)valueSerializer.Deserialize(reader);
            reader.ReadEndElement();
            // Add throws on a duplicate key, including a key already in the dictionary before
            // reading.
            this.Add(key, value);
            reader.ReadEndElement();
            // Skips whitespace between items, so the NodeType check sees the next item or the end
            // tag.
            reader.MoveToContent();
        }

        // Consumes the wrapper's end tag, leaving the reader on whatever follows the dictionary.
        reader.ReadEndElement();
    }

    public void WriteXml(XmlWriter writer)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
        foreach (KeyValuePair<TKey, TValue> entry in this)
        {
            writer.WriteStartElement("item");
            writer.WriteStartElement("key");
            keySerializer.Serialize(writer, entry.Key);
            writer.WriteEndElement();
            writer.WriteStartElement("value");
            valueSerializer.Serialize(writer, entry.Value);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
