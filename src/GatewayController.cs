/*
 * Reads and writes a gateway's network and proxy settings, tests its outbound connection and
 * reboots it, all through one SSHAdapter that the constructor builds and every call shares. Write
 * methods have the adapter turn a configuration object into command strings and then send them.
 * Read methods send a fixed query command and pass the returned lines to an Elaborate method. That
 * method matches each line against a label and hands the remainder to a Decode method, which fills
 * the result object or throws GatewayException on a bad format. Dotted IPv4 text is validated by
 * EvaluateIPV4 before it is parsed.
 */
using Step.Config;
using Step.TellaNia.Builders;
using Step.TellaNia.Events;
using Step.TellaNia.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Step.TellaNia
{
    public class GatewayController
    {
        /// <summary>
        /// Set once in either constructor and used by every public method; nothing in this class
        /// replaces or closes it.
        /// </summary>
        private SSHAdapter SSHAdapter;

        /// <summary>
        /// Defaults to a local gateway as root, with the password of the startup settings; use the
        /// other constructor for any remote host.
        /// </summary>
        public GatewayController()
        {
            SSHAdapter = new SSHAdapter("localhost", "root", ServerConfig.ServerStartupConfig.GatewayPassword);
        }
        public GatewayController(string hostname, string username, string password)
        {
            SSHAdapter = new SSHAdapter(hostname, username, password);
        }

        /// <summary>
        /// Outside this assembly a configuration can only come from the builder or from a read,
        /// because its constructor and setters are internal.
        /// </summary>
        public void WriteGatewayProxyConfiguration(GatewayProxyConfiguration proxyConfiguration)
        {
            string proxyCommand = SSHAdapter.GenerateSshProxyCommand(proxyConfiguration);
            SSHAdapter.SendSSHCommand(proxyCommand);
        }

        /// <summary>
        /// All three commands are generated before anything is sent, so an exception from any
        /// generator stops the write before the gateway is touched; they are then sent as one list
        /// in network, DNS, suffix order.
        /// </summary>
        public void WriteGatewayNetworkConfiguration(GatewayNetworkConfiguration networkConfiguration)
        {
            string networkCommand = SSHAdapter.GenerateSshNetworkCommand(networkConfiguration);
            string dnsCommand = SSHAdapter.GenerateSshDnsCommand(networkConfiguration);
            string suffixCommand = SSHAdapter.GenerateSshDnsSuffxCommand(networkConfiguration);

            SSHAdapter.SendSSHCommand(new List<string>()
            {
                networkCommand,
                dnsCommand,
                suffixCommand,
            });
        }

        public GatewayNetworkConfiguration ReadGatewayNetworkConfiguration()
        {
            // Lines whose label the parser does not recognise are ignored, so a missing label
            // leaves its property at the default of a fresh object (false for hasDhcp, null
            // otherwise).
            return ElaborateConfigFromSshNetworkCommand(SSHAdapter.SendSSHCommand(TALDARENConnectConstants.SSH_GET_NETWORK_COMMAND));
        }

        public GatewayProxyConfiguration ReadGatewayProxyConfiguration()
        {
            return ElaborateConfigFromSshProxyCommand(SSHAdapter.SendSSHCommand(TALDARENConnectConstants.SSH_GET_PROXY_COMMAND));
        }

        public GatewayConnectionStatus TestGatewayConnection(int timeout)
        {
            // Zero passes this check; the timeout is appended to the command constant as decimal
            // digits with no separator, so a timeout of 5 adds "5" to the end.
            if (timeout < 0)
                throw new ArgumentOutOfRangeException("Timeout must be > 0");

            return ElaborateTestConnectionCommand(SSHAdapter.SendSSHCommand(TALDARENConnectConstants.SSH_TEST_CONNECTION_COMMAND + timeout));
        }

        /// <summary>
        /// The task is started but not returned, so the caller learns the outcome only through the
        /// handler, which runs on a thread-pool thread with this controller as sender.
        /// </summary>
        public void RebootGatewayAsync(int delay, EventHandler<GatewayRebootEventHandlerArgs> handler)
        {
            if (delay < 0)
                throw new ArgumentOutOfRangeException("Delay must be > 0");

            Action<int, EventHandler<GatewayRebootEventHandlerArgs>> RebootAction = (del, hand) =>
            {
                GatewayRebootEventHandlerArgs result = new GatewayRebootEventHandlerArgs();
                try
                {
                    // Any exception from the reboot call is turned into ErrorStatus and
                    // ErrorMessage rather than leaving the task, so the handler runs on success
                    // and on failure; on success the args keep their defaults.
                    SSHAdapter.SendSSHReboot(del);
                }
                catch (Exception ex)
                {
                    result.ErrorStatus = true;
                    result.ErrorMessage = ex.Message;
                }

                // A null handler, or an exception thrown by the handler, surfaces only inside the
                // task, and nothing awaits that task.
                hand(this, result);

            };
            // The delay and handler are bound when the task is built, so later changes by the
            // caller do not reach it.
            Task task = new Task(() => RebootAction(delay, handler));
            task.Start();
        }

        /// <summary>
        /// Blocking form of RebootGatewayAsync: exceptions from the adapter reach the caller
        /// directly instead of going into event args.
        /// </summary>
        public void RebootGateway(int delay)
        {
            if (delay < 0)
                throw new ArgumentOutOfRangeException("Delay must be > 0");

            SSHAdapter.SendSSHReboot(delay);
        }

        #region Elaboration

        /// <summary>
        /// Each line is tested against the four labels in this order and only the first match is
        /// decoded, after the label is cut off and the rest trimmed; a label that appears twice
        /// overwrites the earlier value.
        /// </summary>
        private GatewayNetworkConfiguration ElaborateConfigFromSshNetworkCommand(List<string> lines)
        {
            GatewayNetworkConfiguration configuration = new GatewayNetworkConfiguration();

            foreach (string line in lines)
            {
                if (line.StartsWith(TALDARENConnectConstants.IP_ADDR_LABEL))
                    DecodeNetworkIPAddress(line.Remove(0, TALDARENConnectConstants.IP_ADDR_LABEL.Length).Trim(), ref configuration);
                else if (line.StartsWith(TALDARENConnectConstants.GATEWAY_LABEL))
                    DecodeNetworkDefGateway(line.Remove(0, TALDARENConnectConstants.GATEWAY_LABEL.Length).Trim(), ref configuration);
                else if (line.StartsWith(TALDARENConnectConstants.DNSIP_LABEL))
                    DecodeNetworkDnsIp(line.Remove(0, TALDARENConnectConstants.DNSIP_LABEL.Length).Trim(), ref configuration);
                else if (line.StartsWith(TALDARENConnectConstants.DNSPREFIX_LABEL))
                    DecodeNetworkDnsPrefix(line.Remove(0, TALDARENConnectConstants.DNSPREFIX_LABEL.Length).Trim(), ref configuration);
            }

            return configuration;
        }

        /// <summary>
        /// Uses the same prefix matching as the network parser, but only for the proxy address and
        /// no-proxy lines.
        /// </summary>
        private GatewayProxyConfiguration ElaborateConfigFromSshProxyCommand(List<string> lines)
        {
            GatewayProxyConfiguration configuration = new GatewayProxyConfiguration();

            foreach (string line in lines)
            {
                if (line.StartsWith(TALDARENConnectConstants.PROXY_ADDR_LABEL))
                    DecodeProxyAddress(line.Remove(0, TALDARENConnectConstants.PROXY_ADDR_LABEL.Length).Trim(), ref configuration);
                else if (line.StartsWith(TALDARENConnectConstants.NO_PROXY_LABEL))
                    DecodeNoProxyUrls(line.Remove(0, TALDARENConnectConstants.NO_PROXY_LABEL.Length).Trim(), ref configuration);
            }

            return configuration;
        }

        /// <summary>
        /// Starts at OK and lets each non-blank line overwrite it, so the last line decides the
        /// result. An empty reply yields OK, and any unknown non-blank line throws.
        /// </summary>
        private GatewayConnectionStatus ElaborateTestConnectionCommand(List<string> lines)
        {
            GatewayConnectionStatus status = GatewayConnectionStatus.OK;

            foreach (string line in lines)
            {
                if (!string.IsNullOrWhiteSpace(line))
                    DecodeConnectionStatus(line.Trim(), ref status);
            }
            return status;
        }

        #endregion Elaboration

        #region Network decoding

        private void DecodeNetworkIPAddress(string stringValue, ref GatewayNetworkConfiguration configuration)
        {
            // Only the exact text DHCP selects DHCP; ipAddress and netMaskAddress then keep what
            // they held, which is null for a fresh object.
            if (stringValue == "DHCP")
            {
                configuration.hasDhcp = true;
            }
            else
            {
                configuration.hasDhcp = false;

                //xxx.xxx.xxx.xxx/xx
                //1-THIS PART - CAREFUL ABOUT THE FORMAT
                if (!stringValue.Contains('/'))
                    throw new GatewayException("Internal Gateway Error during read (bad format): IP_ADDRESS=" + stringValue);

                //2-SPLIT BY '/'
                string[] tokens = stringValue.Split(new char[] { '/' });
                // Exactly one slash is required, so a/b/c splits into three tokens and throws.
                if (tokens.Length != 2)
                    throw new GatewayException("Internal Gateway Error during read (bad format): IP_ADDRESS=" + stringValue);

                //3-CHEK IP ADDRESS FORMAT [NNN.NNN.NNN.NNN]  
                IPAddress address;
                if (!EvaluateIPV4(tokens[0], out address))
                    throw new GatewayException("Internal Gateway Error during read (bad format): IP_ADDRESS=" + stringValue);

                //4-CHECK IP RANGE ADDRESS FORMAT [NNN.NNN.NNN.NNN/xx]
                IPNetwork network;
                // The whole CIDR text is parsed again only to obtain the mask, so a prefix of /24
                // yields 255.255.255.0. The stored address comes from the first token, not from
                // the network.
                if (!IPNetwork.TryParse(stringValue, out network))
                    throw new GatewayException("Internal Gateway Error during read (bad format): IP_ADDRESS=" + stringValue);

                configuration.ipAddress = address;
                configuration.netMaskAddress = network.Netmask;
            }
        }

        private void DecodeNetworkDefGateway(string stringValue, ref GatewayNetworkConfiguration configuration)
        {
            // The undefined marker clears the default gateway; any other value must be a dotted
            // IPv4 address.
            if (stringValue == TALDARENConnectConstants.UNDEF_VALUE)
            {
                configuration.defaultGatewayAddress = null;
            }
            else
            {
                //CHECK IP ADDRESS FORMAT [NNN.NNN.NNN.NNN]  
                IPAddress address;
                if (!EvaluateIPV4(stringValue, out address))
                    throw new GatewayException("Internal Gateway Error during read (bad format): DEFAULT_GATEWAY=" + stringValue);

                configuration.defaultGatewayAddress = address;
            }
        }

        private void DecodeNetworkDnsIp(string stringValue, ref GatewayNetworkConfiguration configuration)
        {
            if (stringValue == TALDARENConnectConstants.UNDEF_VALUE)
            {
                configuration.dnsAddresses = null;
            }
            else
            {
                //SPLIT BY ' '
                string[] tokens = stringValue.Split(new char[] { ' ' });
                if (tokens.Length == 0)
                {
                    configuration.dnsAddresses = null;
                }
                else
                {
                    IPAddress address;
                    List<IPAddress> addresses = new List<IPAddress>();
                    // Splitting on single spaces leaves empty tokens wherever spaces repeat, and
                    // the loop skips them; a single malformed token rejects the whole line.
                    foreach (string token in tokens)
                    {
                        //EMPTY SPACE REMOVE
                        if (String.IsNullOrEmpty(token))
                            continue;

                        //DNS IP1 ADDRESS FORMAT NN.NN.NN.NN or NNN.NNN.NNN.NNN
                        if (!EvaluateIPV4(token, out address))
                            throw new GatewayException("Internal Gateway Error during read (bad format): DNS_IP=" + stringValue);

                        addresses.Add(address);
                    }
                    // The list is stored only after every token has passed, so when a token
                    // throws, dnsAddresses keeps its earlier value.
                    configuration.dnsAddresses = addresses;
                }
            }
        }

        private void DecodeNetworkDnsPrefix(string stringValue, ref GatewayNetworkConfiguration configuration)
        {
            if (stringValue == TALDARENConnectConstants.UNDEF_VALUE)
            {
                configuration.dnsPrefixes = null;
            }
            else
            {
                //SPLIT BY ' '
                string[] tokens = stringValue.Split(new char[] { ' ' });
                if (tokens.Length == 0)
                {
                    configuration.dnsPrefixes = null;
                }
                else
                {
                    // Prefixes are not validated; only the empty tokens left by repeated spaces
                    // are removed.
                    configuration.dnsPrefixes = tokens.Where(X => !String.IsNullOrEmpty(X)).ToList();
                }
            }
        }

        #endregion Network decoding

        #region Proxy decoding

        /// <summary>
        /// The presence of @ chooses the form: without it the text must be host:port, and with it
        /// user:password@host:port.
        /// </summary>
        private void DecodeProxyAddress(string stringValue, ref GatewayProxyConfiguration configuration)
        {
            if (stringValue == TALDARENConnectConstants.UNDEF_VALUE)
            {
                configuration.hasProxy = false;
            }
            else
            {
                configuration.hasProxy = true;

                //NO USERNAME - PASSWORD [server-name:port]
                if (!stringValue.Contains("@"))
                {
                    configuration.username = null;
                    configuration.password = null;

                    if (!stringValue.Contains(':'))
                        throw new GatewayException("Internal Gateway Error during read (bad format): PROXY=" + stringValue);

                    string[] tokens = stringValue.Split(new char[] { ':' });
                    // Exactly one colon is allowed, so a host that contains colons, such as IPv6
                    // text, throws.
                    if (tokens.Length != 2)
                        throw new GatewayException("Internal Gateway Error during read (bad format): PROXY=" + stringValue);

                    configuration.address = tokens[0];
                    uint port;
                    // The port must parse as an unsigned integer; for example, srv:8080 gives
                    // address srv and port 8080.
                    if (!uint.TryParse(tokens[1], out port))
                        throw new GatewayException("Internal Gateway Error during read (bad format): PROXY=" + stringValue);

                    configuration.port = port;
                }
                //SI USERNAME - PASSWORD [username:password@server-name:port]
                else
                {
                    // For example, u:p@srv:8080 splits into u:p and srv:8080, giving username u,
                    // password p, address srv and port 8080. A colon or @ inside the password
                    // changes the token counts and throws.
                    string[] memoToken = stringValue.Split(new char[] { '@' });
                    if (memoToken.Length != 2)
                        throw new GatewayException("Internal Gateway Error during read (bad format): PROXY=" + stringValue);

                    if (!memoToken[0].Contains(':'))
                        throw new GatewayException("Internal Gateway Error during read (bad format): PROXY=" + stringValue);
                    if (!memoToken[1].Contains(':'))
                        throw new GatewayException("Internal Gateway Error during read (bad format): PROXY=" + stringValue);

                    string[] tokenU = memoToken[0].Split(new char[] { ':' });
                    string[] tokenP = memoToken[1].Split(new char[] { ':' });
                    if (tokenU.Length != 2)
                        throw new GatewayException("Internal Gateway Error during read (bad format): PROXY=" + stringValue);
                    if (tokenP.Length != 2)
                        throw new GatewayException("Internal Gateway Error during read (bad format): PROXY=" + stringValue);

                    configuration.username = tokenU[0];
                    configuration.password = tokenU[1];

                    configuration.address = tokenP[0];
                    uint port;
                    if (!uint.TryParse(tokenP[1], out port))
                        throw new GatewayException("Internal Gateway Error during read (bad format): PROXY=" + stringValue);

                    configuration.port = port;
                }
            }
        }

        private void DecodeNoProxyUrls(string stringValue, ref GatewayProxyConfiguration configuration)
        {
            if (stringValue == TALDARENConnectConstants.UNDEF_VALUE)
            {
                configuration.noproxyAddresses = null;
            }
            else
            {
                //REMOVE " CAHARACTER + SPLIT
                string[] tokens = stringValue.Trim(new char[] { '"' }).Split(new char[] { ',' });
                // Only the surrounding double quotes are removed before splitting on commas and
                // trimming each entry, so "a, b" gives a and b, while a trailing comma keeps an
                // empty entry.
                for (int i = 0; i < tokens.Length; ++i)
                    tokens[i] = tokens[i].Trim();

                if (tokens.Length == 0)
                {
                    configuration.noproxyAddresses = null;
                }
                else
                {
                    configuration.noproxyAddresses = tokens.ToList();
                }
            }
        }

        #endregion Proxy decoding

        #region Connection Status

        private void DecodeConnectionStatus(string stringValue, ref GatewayConnectionStatus status)
        {
            // The trimmed line must equal one of the three constants exactly, and the comparison
            // is case-sensitive.
            if (stringValue == TALDARENConnectConstants.CONNECTION_OK_VALUE)
                status = GatewayConnectionStatus.OK;
            else if (stringValue == TALDARENConnectConstants.CONNECTION_NOWEB_VALUE)
                status = GatewayConnectionStatus.WEB_ERROR;
            else if (stringValue == TALDARENConnectConstants.CONNECTION_NOPORT_VALUE)
                status = GatewayConnectionStatus.PORT_ERROR;
            else
                throw new GatewayException("Internal Gateway Error during Connection-Test (bad format): " + stringValue);
        }

        #endregion Connection Status

        #region Header Constraint Checker

        private bool EvaluateIPV4(string stringValue, out IPAddress address)
        {
            // Each octet must be 0 to 255 written with at most three digits, so 256 or a fifth
            // group fails. This keeps short forms such as a bare 1, which IPAddress.TryParse would
            // otherwise accept, out of the parse.
            Regex regex = new Regex(@"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            if (regex.IsMatch(stringValue))
            {
                // The regex has already restricted the text to a dotted quad, so the TryParse
                // result is not consulted.
                IPAddress.TryParse(stringValue, out address);
                return true;
            }

            address = new IPAddress(0);
            return false;
        }

        #endregion Header Constraint Checker
    }
}
