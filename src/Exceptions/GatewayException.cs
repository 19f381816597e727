using System;

namespace Step.TellaNia.Exceptions
{
    /// <summary>
    /// Exception Launched by Gateway operation
    /// </summary>
    public class GatewayException:Exception
    {
        /// <summary>
        /// Only a message constructor exists, so the inner exception is never attached; the cause
        /// lives only in the message text.
        /// </summary>
        public GatewayException(string message):base(message) { }
     }
}
