/*
 * Turns a list of ComponentInfo wrappers back into their SoftwareComponent models in the same
 * order, keeping a null where a wrapper holds none.
 */
using Torritix.Obviria.Update.XmlModels;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    public static class ComponentInfoExtentions
    {
        public static List<SoftwareComponent> ToSoftwareComponent(this List<ComponentInfo> componentInfos)
        {
            return componentInfos.Select(info => info.SoftwareComponent).ToList();
        }
    }
}
