using System;

namespace Step.TellaNia.Events
{
    /// <summary>
    /// Event arguments for Reboot events
    /// </summary>
    public class GatewayRebootEventHandlerArgs : EventArgs
    {
        /// <summary>
        /// True if Error occured, false otherwise
        /// </summary>
        public bool ErrorStatus { get; internal set; }

        /// <summary>
        /// Description of error
        /// </summary>
        public string ErrorMessage { get; internal set; }

        public GatewayRebootEventHandlerArgs()
        {
            // Defaults to no error with an empty message, so handlers can read ErrorMessage
            // without a null check.
            ErrorStatus = false;
            ErrorMessage = "";

        }
    }
}
