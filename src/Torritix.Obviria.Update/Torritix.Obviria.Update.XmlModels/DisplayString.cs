/*
 * Base for elements carrying a CDATA Display child; ToString returns its text.
 */
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
  public class DisplayString
  {
    [XmlElement("Display")]
    public CDataString Display = new CDataString();

    public override string ToString()
    {
      return Display.Value;
    }
  }
}
