/*
 * Holds a string and a language tag, and writes and reads its own XML form. Reading takes the lang
 * attribute and the element text. Writing emits the attribute and puts the text in a CDATA
 * section. Implicit conversions let it be used wherever a plain string is expected.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class CDataString : IXmlSerializable
    {
        const string LANG = "lang";

        public string Language = "en";

        public string Value = string.Empty;

        public CDataString() { }

        public CDataString(string val, string lang = "en")
        {
            Value = val;
            Language = lang;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader.HasAttributes)
            {
                // If the element has other attributes but no lang, Language becomes empty instead
                // of staying "en"; an element with no attributes keeps "en".
                Language = reader.GetAttribute(LANG) ?? string.Empty;
            }

            if (!reader.IsEmptyElement)
            {
                // ReadElementContentAsString also consumes the end tag, and the empty-element
                // branch calls Read, so in both cases the reader ends up past this element.
                Value = reader.ReadElementContentAsString() ?? string.Empty;
            }
            else
            {
                reader.Read();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            if (!string.IsNullOrEmpty(Language))
            {
                writer.WriteAttributeString(LANG, Language);
            }

            // An empty or whitespace-only Value writes no CDATA, so it reads back as an empty
            // Value.
            if (!string.IsNullOrWhiteSpace(Value))
            {
                writer.WriteCData(Value);
            }
        }

        public static implicit operator string(CDataString val)
        {
            return val.Value;
        }

        public static implicit operator CDataString(string val)
        {
            return new CDataString() { Value = val };
        }

        /// <summary>
        /// Only Value is compared, either with another CDataString's Value or with a string;
        /// Language plays no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Value == (obj is CDataString ? ((CDataString)obj).Value : (string)obj);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode() + Language.GetHashCode();
        }
    }
}
