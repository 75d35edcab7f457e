/*
 * Gives a string-to-string NiceDictionary custom XML serialization as a flat run of alternating
 * key and value elements inside the wrapper element. WriteXml writes each pair as a key element
 * followed by a value element. ReadXml reads them back, adding a pair once both halves have been
 * seen and skipping pairs where either text is empty.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Assets.Scripts.General;
using com.drarezo.utilities.extensions;

namespace com.drarezo.utilities.collections
{
    // this is a class implemented to custom-serialize
    // b/c we want <entry><key>key</key><value>value</value></entry>
    // because multiple-root-element problem

    public class StringNiceDictionary : NiceDictionary<string, string>, IXmlSerializable
    {
        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            string key = string.Empty, val = string.Empty;
            bool keySet = false, valueSet = false;

            // Must be read before the first Read moves off the wrapper; an empty wrapper has no
            // end element to consume.
            bool wrapperIsEmpty = reader.IsEmptyElement;
            // The variable holds Read's result, not emptiness, and is checked only once; the loop
            // then ends only through the break.
            bool isEmptyElement = reader.Read();
            while (isEmptyElement)
            {
                if (reader.Name == "key" && reader.IsStartElement())
                {
                    // ReadElementString advances past the element, so the loop moves on without
                    // another Read.
                    key = reader.ReadElementString();
                    keySet = true;
                }
                else if (reader.Name == "value" && reader.IsStartElement())
                {
                    val = reader.ReadElementString();
                    valueSet = true;
                }
                else
                {
                    break;
                }

                if (keySet)
                {
                    if (valueSet)
                    {
                        // Pairs with an empty key or value are dropped; Add logs rather than
                        // throws on a repeated key and keeps the first value.
                        if (key != string.Empty && val != string.Empty)
                        {
                            Add(key, val);
                        }
                        keySet = valueSet = false;
                    }
                }
            }

            if (!wrapperIsEmpty && reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (string key in Keys)
            {
                writer.WriteElementString("key", key);
                writer.WriteElementString("value", this[key]);
            }
        }

        #endregion

    }
}
