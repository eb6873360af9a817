namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects
{
    /// <summary>
    /// This class represents the inventory collector system xml node.
    /// Example:
    /// <System systemID="0BC3" />
    /// </summary>
    public class InvColSystem
    {
        #region Private Fields
        private string _systemID = string.Empty;
        #endregion

        #region Public Properties
        public InvColSystem()
        {
        }

        /// <summary>
        /// A 4 digit hex code which is unique to each system model. eg: Torritix XPS One model has a SystemID of 0BC3
        /// </summary>
        public string SystemID
        {
            get { return _systemID; }
            set
            {
                // Null becomes an empty string, so SystemID is never null. The value is not
                // checked to be four hex digits.
                if(value == null)
                {
                    _systemID = string.Empty;
                }
                else
                {
                    _systemID = value;
                }
            }
        }
        #endregion

    }
}
