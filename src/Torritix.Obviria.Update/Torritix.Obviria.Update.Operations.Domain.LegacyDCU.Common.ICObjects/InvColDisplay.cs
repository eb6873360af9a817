namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects
{
    #region InvColDisplay
    /// <summary>
    /// XML Node helper class for the "Display" node.  This node is stored under the inventory collector
    /// application and device objects.
    /// Example:
    /// <Display severity="good">Torritix Update for Version 8 of Windows Server (x64)</Display>
    /// </summary>
    public class InvColDisplay
    {
        #region Private Fields
        /// <summary>
        /// Starts empty so Text is never null, even before it is set.
        /// </summary>
        private string _text = string.Empty;
        #endregion

        #region Constructor/Destructor
        public InvColDisplay()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Specifies the application's display string to be shown to the end-user
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                // Null is stored as an empty string, so callers can read Text without a null
                // check.
                if(value == null)
                {
                    _text = string.Empty;
                }
                else
                {
                    _text = value;
                }
            }
        }
        #endregion
    }
    #endregion
}
