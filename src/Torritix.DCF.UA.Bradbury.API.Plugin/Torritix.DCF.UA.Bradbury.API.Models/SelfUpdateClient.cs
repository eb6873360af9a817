/*
 * Settable record of an application name, component id, update action and callback string, with no
 * validation or defaults.
 */
using Torritix.DCF.UA.Bradbury.APIs.Enums;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    public class SelfUpdateClient
    {
        public string AppName { get; set; }

        public string ComponentID { get; set; }

        public UpdateAction UpdateAction { get; set; }

        public string Callback { get; set; }
    }
}
