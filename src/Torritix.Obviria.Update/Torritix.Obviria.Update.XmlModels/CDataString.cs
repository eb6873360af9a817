/*
 * Holds a text value plus a language tag and serializes itself by hand. It writes the text as a
 * CDATA section with a lang attribute and reads both back.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Torritix.Obviria.Update.XmlModels
{
  public class CDataString : IXmlSerializable
  {
    private const string Lang = "lang";
    public string Language = "en";
    public string Value = string.Empty;

    public CDataString() 
    {}

    public CDataString(string val, string lang = "en")
    {
      Value = val;
      Language = lang;
    }

    #region IXmlSerializable Members

    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      // A missing lang attribute on an element with other attributes leaves Language empty. With
      // no attributes at all, Language keeps its current value, "en" by default.
      if (reader.HasAttributes)
      {
        Language = reader.GetAttribute(Lang) ?? string.Empty;
      }

      if (!reader.IsEmptyElement)
      {
        Value = reader.ReadElementContentAsString() ?? string.Empty;
      }
      else
      {
        // ReadXml must move past its element, so an empty element is stepped over with Read.
        reader.Read();
      }
    }

    public void WriteXml(XmlWriter writer)
    {
      if (!string.IsNullOrEmpty(Language))
      {
        writer.WriteAttributeString(Lang, Language);
      }

      // Empty or whitespace-only text writes no CDATA, so the element comes out empty.
      if (!string.IsNullOrWhiteSpace(Value))
      {
        writer.WriteCData(Value);
      }
    }

    #endregion

     public static implicit operator string(CDataString val)
    {
      return val.Value;
    }

    public static implicit operator CDataString(string val)
    {
      return new CDataString() { Value = val };
    }

    /// <summary>
    /// Equality looks only at Value, so instances with the same text but different languages are
    /// equal. Any other object is cast to string and compared with Value.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is CDataString)
      {
        return Value == ((CDataString)obj).Value;
      }
      return Value == (string)obj;
    }

    public override int GetHashCode()
    {
      return Value.GetHashCode() + Language.GetHashCode();
    }
  }
}
