/*
 * Update urgency levels numbered from 1, so the default 0 names no member.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    public enum ComponentUrgencyType
    {
        Recommended = 1,
        Urgent = 2,
        Optional = 3,
        Security = 4
    }
}
