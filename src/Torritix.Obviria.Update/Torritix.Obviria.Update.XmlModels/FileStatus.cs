/*
 * File states numbered from 0, so Unknown is the default value.
 */
namespace Torritix.Obviria.Update.XmlModels
{
    public enum FileStatus
    {
        Unknown,
        NoChange,
        NewlyAdded,
        Modified,
        ToBeDeleted        
    }
}
