/*
 * Holds proxy settings read from the gateway or built by GatewayProxyConfigurationBuilder; only
 * this assembly can create or change one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Step.TellaNia
{
    public class GatewayProxyConfiguration
    {
        internal GatewayProxyConfiguration()
        {
        }

        public bool hasProxy { get; internal set; }
        public string address { get; internal set; }
        /// <summary>
        /// Zero means no port: the builder sets it when there is no proxy, and ToString prints null
        /// for it.
        /// </summary>
        public uint port { get; internal set; }
        public string username { get; internal set; }
        public string password { get; internal set; }
        /// <summary>
        /// Null means no exclusions were supplied or the gateway reported the undefined marker.
        /// </summary>
        public IEnumerable<string> noproxyAddresses { get; internal set; }

        public override string ToString()
        {
            return "hasProxy: " + hasProxy.ToString() + Environment.NewLine +
                "address: " + (address != null ? address : "null") + Environment.NewLine +
                "port: " + (port != 0 ? port.ToString() : "null") + Environment.NewLine +
                "username: " + (username != null ? username : "null") + Environment.NewLine +
                "password: " + (password != null ? password : "null") + Environment.NewLine +
                "noproxyAddresses: " + (noproxyAddresses != null ? string.Join(",", noproxyAddresses) : "null");
        }
    }
}
