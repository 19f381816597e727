/*
 * Holds a gateway's IPv4 settings, either decoded from the gateway's reply by GatewayController or
 * assembled by GatewayNetworkConfigurationBuilder; the internal constructor and setters keep
 * creation and changes inside this assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Step.TellaNia
{
    public class GatewayNetworkConfiguration
    {
        internal GatewayNetworkConfiguration()
        {
        }

        public bool hasDhcp { get; internal set; }
        public IPAddress ipAddress { get; internal set; }
        public IPAddress netMaskAddress { get; internal set; }
        public IPAddress defaultGatewayAddress { get; internal set; }
        /// <summary>
        /// Null means no DNS addresses were supplied or the gateway reported the undefined marker.
        /// </summary>
        public IEnumerable<IPAddress> dnsAddresses { get; internal set; }
        public IEnumerable<string> dnsPrefixes { get; internal set; }

        /// <summary>
        /// Writes one name: value pair per line, printing null for unset fields and joining the
        /// lists with commas.
        /// </summary>
        public override string ToString()
        {
            return "hasDhcp: " + hasDhcp.ToString() + Environment.NewLine +
                "ipAddress: " + (ipAddress != null ? ipAddress.ToString() : "null") + Environment.NewLine +
                "netMaskAddress: " + (netMaskAddress != null ? netMaskAddress.ToString() : "null") + Environment.NewLine +
                "defaultGatewayAddress: " + (defaultGatewayAddress != null ? defaultGatewayAddress.ToString() : "null") + Environment.NewLine +
                "dnsAddresses: " + (dnsAddresses != null ? string.Join<IPAddress>(",", dnsAddresses) : "null") + Environment.NewLine +
                "dnsPrefixes: " + (dnsPrefixes != null ? string.Join(",", dnsPrefixes) : "null");
        }
    }
}
