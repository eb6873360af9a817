namespace Torritix.DCF.UA.Bradbury.API.Models
{
    /// <summary>
    /// The application calling the API (mirror of Torritix.Obviria.Update.ApplicationInfo, mapped by JSON).
    /// </summary>
    public class ApplicationInfo
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }
}
