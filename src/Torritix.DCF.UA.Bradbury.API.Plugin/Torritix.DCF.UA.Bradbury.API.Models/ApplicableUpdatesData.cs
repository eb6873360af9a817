using System.Collections.Generic;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    /// <summary>
    /// The updates a scan found (mirror of Torritix.Obviria.Update.ApplicableUpdatesData, mapped by JSON).
    /// </summary>
    public class ApplicableUpdatesData
    {
        public List<TorritixUpdatePackageInfo> PdkUpdates { get; set; }
    }
}
