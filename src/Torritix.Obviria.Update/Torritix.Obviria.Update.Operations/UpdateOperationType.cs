/*
 * Two update retrieval modes numbered from 1, the second ignoring custom lists.
 */
namespace Torritix.Obviria.Update.Operations
{
    internal enum UpdateOperationType
    {
        GetPdkUpdates = 1,
        GetPdkUpdatesIgnoreCustomLists = 2
    }
}
