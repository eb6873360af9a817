/*
 * Wraps each SoftwareComponent in the list in a new ComponentInfo, keeping their order. A null
 * entry still gets a wrapper, since the ComponentInfo constructor accepts null.
 */
using Torritix.Obviria.Update.XmlModels;
using System.Collections.Generic;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    public static class SoftwareComponentExtentions
    {
        public static List<ComponentInfo> ToComponentInfo(this List<SoftwareComponent> components)
        {
            var result = new List<ComponentInfo>();
            components.ForEach(component =>
            {
                result.Add(new ComponentInfo(component));
            });
            return result;
        }
    }
}
