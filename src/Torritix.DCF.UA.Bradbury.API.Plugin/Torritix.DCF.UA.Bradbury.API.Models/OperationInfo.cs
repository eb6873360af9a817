using Torritix.DCF.UA.Bradbury.APIs.Enums;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    /// <summary>
    /// This is a settable holder with no validation. String members stay null and OperationCategory
    /// keeps its default value until assigned.
    /// </summary>
    public class OperationInfo
    {
        /// <summary>
        /// Name of the Operation
        /// </summary>
        public string OperationName { get; set; }

        /// <summary>
        /// The category of the operation
        /// </summary>
        public OperationCategory OperationCategory { get; set; }

        /// <summary>
        /// The owner of the operation
        /// </summary>
        public string Owner { get; set; }

        /// <summary>
        /// The Id of the operation
        /// </summary>
        public string OperationId { get; set; }
    }
}
