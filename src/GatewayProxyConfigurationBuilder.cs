/*
 * Collects proxy settings on one configuration object through chained setters and checks them in
 * GenerateConfiguration, which hands back that same object rather than a copy.
 */
using Step.TellaNia.Builders;
using System.Collections.Generic;
using System.Net;

namespace Step.TellaNia
{
    public class GatewayProxyConfigurationBuilder : IBuilder
    {
        private GatewayProxyConfiguration config;

        public GatewayProxyConfigurationBuilder()
        {
            config = new GatewayProxyConfiguration();
        }

        public GatewayProxyConfigurationBuilder HasProxy(bool useProxy)
        {
            config.hasProxy = useProxy;
            return this;
        }

        public GatewayProxyConfigurationBuilder Address(string address)
        {
            config.address = address;
            return this;
        }

        /// <summary>
        /// Runs CheckIpAddress before storing the address's text form, so this overload is checked
        /// when it is called rather than at generation.
        /// </summary>
        public GatewayProxyConfigurationBuilder Address(IPAddress address)
        {
            CheckIpAddress(address);

            config.address = address.ToString();
            return this;
        }

        public GatewayProxyConfigurationBuilder Port(uint port)
        {
            config.port = port;
            return this;
        }

        public GatewayProxyConfigurationBuilder Username(string username)
        {
            config.username = username;
            return this;
        }

        public GatewayProxyConfigurationBuilder Password(string password)
        {
            config.password = password;
            return this;
        }

        public GatewayProxyConfigurationBuilder NoproxyAddresses(IEnumerable<string> addresses)
        {
            config.noproxyAddresses = addresses;
            return this;
        }

        public GatewayProxyConfiguration GenerateConfiguration()
        {
            // Without a proxy, every other field is cleared and nothing is checked, so an address
            // set earlier is dropped.
            if (!config.hasProxy)
            {
                config.address = null;
                config.port = 0;
                config.username = null;
                config.password = null;
                config.noproxyAddresses = null;

                return config;
            }
            else
            {
                // With a proxy, the address must be set, and the port is stored as given.
                CheckNotNull(config.address, "Address");
                CheckNoEmptySpaces(config.address, "Address");

                // Username and password are optional and checked independently, so a username
                // without a password passes.
                if (config.username != null)
                    CheckNoEmptySpaces(config.username, "Username");
                if (config.password != null)
                    CheckNoEmptySpaces(config.password, "Password");

                if (config.noproxyAddresses != null)
                {
                    // Each exclusion is checked in turn, and the first entry that fails stops
                    // generation.
                    foreach (string address in config.noproxyAddresses)
                        CheckNoEmptySpaces(address, "NoproxyAddresses");
                }


                return config;
            }
        }
    }
}
