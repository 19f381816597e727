/*
 * Collects network settings on one configuration object through chained setters and validates them
 * only in GenerateConfiguration. That method returns the same object rather than a copy, so setter
 * calls made after generation change the configuration already returned.
 */
using Step.TellaNia.Builders;
using System.Collections.Generic;
using System.Net;

namespace Step.TellaNia
{
    public class GatewayNetworkConfigurationBuilder : IBuilder
    {
        private GatewayNetworkConfiguration _Config;

        public GatewayNetworkConfigurationBuilder()
        {
            _Config = new GatewayNetworkConfiguration();
        }

        public GatewayNetworkConfigurationBuilder HasDhcp(bool useDhcp)
        {
            _Config.hasDhcp = useDhcp;
            return this;
        }

        public GatewayNetworkConfigurationBuilder IpAddress(IPAddress ipAddress)
        {
            _Config.ipAddress = ipAddress;
            return this;
        }

        public GatewayNetworkConfigurationBuilder NetMaskAddress(IPAddress netMask)
        {
            _Config.netMaskAddress = netMask;
            return this;
        }

        public GatewayNetworkConfigurationBuilder DefaultGatewayAddress(IPAddress gateway)
        {
            _Config.defaultGatewayAddress = gateway;
            return this;
        }

        public GatewayNetworkConfigurationBuilder DnsAddresses(IEnumerable<IPAddress> dns)
        {
            _Config.dnsAddresses = dns;
            return this;
        }

        public GatewayNetworkConfigurationBuilder DnsPrefixes(IEnumerable<string> dnsPrefixes)
        {
            _Config.dnsPrefixes = dnsPrefixes;
            return this;
        }

        public GatewayNetworkConfiguration GenerateConfiguration()
        {
            // With DHCP the static fields are cleared whatever was set, so
            // HasDhcp(true).IpAddress(x) yields a null ipAddress. Without DHCP, the address, mask
            // and default gateway must all be set and must pass the checks below.
            if (_Config.hasDhcp)
            {
                _Config.ipAddress = null;
                _Config.netMaskAddress = null;
                _Config.defaultGatewayAddress = null;
            }
            else
            {
                CheckNotNull(_Config.ipAddress, "IpAddress");
                CheckNotNull(_Config.netMaskAddress, "NetMaskAddress");
                CheckNotNull(_Config.defaultGatewayAddress, "DefaultGatewayAddress");

                CheckIpAddress(_Config.ipAddress);
                CheckNetmaskAddress(_Config.netMaskAddress);
                CheckIpAddress(_Config.defaultGatewayAddress);
            }

            // DNS addresses and prefixes are checked in both modes, and a null list skips its
            // checks.
            if(_Config.dnsAddresses != null)
            {
                foreach (IPAddress address in _Config.dnsAddresses)
                    CheckIpAddress(address);
            }

            if(_Config.dnsPrefixes != null)
            {
                // An exception from any check stops generation; in DHCP mode the static fields
                // have already been cleared by then.
                foreach (string prefix in _Config.dnsPrefixes)
                    CheckNoEmptySpaces(prefix, "DnsPrefixes");
            }


            return _Config;
        }
    }

}
