/*
 * Decides whether a System manifest entry belongs to a machine. It checks first for an exact,
 * case-sensitive system ID, then compares a whitespace-free model name ignoring case.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Torritix.Obviria.Update.XmlModels.ADR
{
    public static class SystemComponentExtension
    {
        public static bool IsModelMatch(this SystemComponent objThis, string systemId, string model)
        {
            var match = false;

            if (objThis.SystemID == systemId)
            {
                match = true;
            }
            else
            {
                // All whitespace is removed, and the given model may equal LOB followed by Model
                // or Model followed by LOB. LOB "Pro", Model "5 10" and model "510 pro" give
                // "510pro", which equals "510Pro" ignoring case.
                var dataModel = Regex.Replace(objThis.Model, @"\s", string.Empty);
                var dataLOB = Regex.Replace(objThis.LOB, @"\s", string.Empty);
                // Trim model values
                var modelName = Regex.Replace(model, @"\s", string.Empty);
                if (string.Compare(modelName, string.Join(string.Empty, dataLOB, dataModel), StringComparison.OrdinalIgnoreCase) == 0
                  || string.Compare(modelName, string.Join(string.Empty, dataModel, dataLOB), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    match = true;
                }
            }

            return match;
        }
    }
}
