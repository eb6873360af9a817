/*
 * Applicability source: Catalog, which is 0 and the default, or Inventory (1).
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    public enum SystemApplicabilityType
    {
        Catalog = 0,
        Inventory = 1
    }
}
