using Renci.SshNet;
using Renci.SshNet.Common;
using Step.TellaNia.Exceptions;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Step.TellaNia
{
    /// <summary>
    /// Compute simple SSH command
    /// </summary>
    public class SSHAdapter
    {

        /// <summary>
        /// Host to contact, eg "192.168.1.11", "gateway.local", "mymachine.network.local"
        /// </summary>
        private string Host;

        /// <summary>
        /// Username to use for SSH connection - Need sudo rights
        /// </summary>
        private string Username;

        /// <summary>
        /// Password to use for SSH connection
        /// </summary>
        private string Password;

        /// <summary>
        /// Build a SSHAdapter
        /// </summary>
        /// <param name="host">Host to contact</param>
        /// <param name="username">Username for connecting</param>
        /// <param name="password">Password for connectiong</param>
        public SSHAdapter(string host, string username, string password)
        {
            this.Host = host;
            this.Username = username;
            this.Password = password;
        }

        /// <summary>
        /// Send a simple SSH command
        /// </summary>
        /// <param name="command">COmmand to launch on distant host</param>
        /// <returns></returns>
        public List<string> SendSSHCommand(string command)
        {
            // Wraps the single command in a one-item list so both overloads share the same
            // connect, run and error mapping path.
            return SendSSHCommand(new List<String>() { command });
        }

        /// <summary>
        /// Send a SSH commands sequence execution
        /// </summary>
        /// <param name="command">List of commands to make</param>
        /// <returns></returns>
        public List<string> SendSSHCommand(IEnumerable<string> command)
        {
            List<string> response = new List<string>();

            // Connect to Gateway
            SshClient sshGatewayClient = new SshClient(this.Host, this.Username, this.Password);

            try
            {
                // Connect to Gateway
                sshGatewayClient.Connect();
                
                // launch commands
                foreach (var cmd in command)
                {
                    // Commands run in order on one connection; the first one with a non-zero exit
                    // status stops the sequence and later commands never run.
                    SshCommand readCommand = sshGatewayClient.RunCommand(cmd);
                    // Output of every command is split on newline and appended, so the result
                    // mixes lines from all commands that ran, including the failing one, and a
                    // trailing newline yields an empty last entry.
                    response.AddRange(readCommand.Result.Split(new[] { "\n" }, StringSplitOptions.None));
                    if (readCommand.ExitStatus != 0)
                    {
                        // Disconnects before throwing because the throw leaves the try block and
                        // the later Disconnect call would be skipped.
                        sshGatewayClient.Disconnect();
                        // Only the remote error text goes into the message; any output of this
                        // failing command is lost to the caller since response is never returned.
                        throw new GatewayException("Internal Gateway Error: " + readCommand.Error);
                    }
                }

                // disconnect line
                sshGatewayClient.Disconnect();

            }
            // Standard exceptions
            catch (SocketException)
            {
                // Every SSH.NET and socket failure is mapped to a GatewayException, so callers
                // only need to catch that one type.
                throw new GatewayException("Connection Error:  - Host:" + this.Host);
            }
            catch (SshConnectionException)
            {
                throw new GatewayException("Connection Error:  - Host:" + this.Host);
            }
            catch (ProxyException)
            {
                throw new GatewayException("Proxy Error:  - Host:" + this.Host);
            }
            catch (SshAuthenticationException)
            {
                throw new GatewayException("Authentication Error:  - Host:" + this.Host);
            }
            catch (SshException)
            {
                // SshException is caught after its more specific subclasses above; moving it
                // earlier would hide the connection, proxy and authentication cases.
                throw new GatewayException("Internal command Error:  - Host:" + this.Host);
            }

            // Gateway Exception case
            catch (GatewayException e)
            {
                // Rethrows its own GatewayException as a new instance so the generic Exception
                // handler below does not wrap it as an unknown error; the original stack trace is
                // not kept.
                throw new GatewayException(e.Message);
            }
            //Unknown Exception
            catch (Exception e)
            {
                // Appends the full exception text, including its stack trace, to the message.
                throw new GatewayException("Unknown Error: " + e);
            }
            finally
            {
                sshGatewayClient.Dispose();
            }

            return response;

        }




        /// <summary>
        /// Send the reboot order to remote machine, and wait until it re-boot
        /// </summary>
        /// <param name="seconds">time to wait before rebooting</param>
        public void SendSSHReboot(int seconds)
        {

            // Give reboot order
            SendSSHCommand(TALDARENConnectConstants.SSH_GW_REBOOT_COMMAND + seconds);

            // Wait for restart to start
            Thread.Sleep((seconds + 5) * 1000);

            // we can stay in this infinite loop only
            // 2 minutes max
            DateTime startTime = DateTime.Now;

            // One client is reused for every probe in both loops below; a failed Connect leaves it
            // disconnected so the next iteration can retry.
            SshClient sshGatewayClient = new SshClient(this.Host, this.Username, this.Password);
            //=========================
            //=
            //=     DURING REBOOT
            //=
            //=========================
            //------------------------
            // Check Machine disconnection
            //------------------------
            bool hasBeenDisconnected = false;
            // First phase: keep connecting until a connection fails, which marks the gateway as
            // gone down. A successful probe sleeps REBOOT_MSWAIT_BETWEEN_OP before the next
            // attempt.
            do
            {
                // The timeout check sits inside the try so the GatewayException it throws passes
                // through the GatewayException handler below, not the retry handlers.
                try
                {
                    // Exit loop
                    if ((DateTime.Now - startTime) > TimeSpan.FromMinutes(TALDARENConnectConstants.REBOOT_MINUTES_MAX))
                        throw new GatewayException("Timeout Error during reboot - Gateway has never been rebooted");

                    // check is "host" respond ping
                    sshGatewayClient.Connect();

                    // Pause between successful probes so the loop does not hammer the gateway
                    // while it is still up.
                    Thread.Sleep(TALDARENConnectConstants.REBOOT_MSWAIT_BETWEEN_OP);
                    sshGatewayClient.Disconnect();
                }
                // Machine is rebooting
                catch (SocketException)
                {
                    // Any socket or SSH failure counts as the gateway having gone down; an
                    // authentication or proxy error also lands here because both derive from
                    // SshException.
                    hasBeenDisconnected = true;
                }
                catch (SshConnectionException)
                {
                    hasBeenDisconnected = true;
                }
                catch (SshException)
                {
                    // This general SshException case also catches the more specific SSH errors, so
                    // none of them reach the unknown error handler.
                    hasBeenDisconnected = true;
                }

                // Gateway Exception case
                catch (GatewayException e)
                {
                    throw new GatewayException(e.Message);
                }
                //Unknown Exception
                catch (Exception e)
                {
                    throw new GatewayException("Unknown Error during reboot: " + e);
                }
            } while (hasBeenDisconnected == false);

            //  "host" now does not respond => restart is on route
            //=========================
            //=
            //=     AFTER REBOOT
            //=
            //=========================
            //------------------------
            // Check alive again
            //------------------------

            bool isAlive;
            // Second phase: retry until Connect succeeds. The same start time is used, so both
            // phases together share the REBOOT_MINUTES_MAX budget, counted after the initial
            // sleep.
            isAlive = false;
            do
            {
                try
                {
                    // Exit loop
                    if ((DateTime.Now - startTime) > TimeSpan.FromMinutes(TALDARENConnectConstants.REBOOT_MINUTES_MAX))
                        throw new GatewayException("Timeout Error during reboot - Gateway not found during reboot");

                    sshGatewayClient.Connect();
                    // Reaching this line means the gateway accepts SSH again; the connection stays
                    // open until the Disconnect after the loop.
                    isAlive = true;

                }
                // Machine is rebooting
                catch (SocketException)
                {
                    // wait few ms, before checking alive
                    Thread.Sleep(TALDARENConnectConstants.REBOOT_MSWAIT_BETWEEN_OP);
                }
                catch (SshConnectionException)
                {
                    // wait few ms, before checking alive
                    Thread.Sleep(TALDARENConnectConstants.REBOOT_MSWAIT_BETWEEN_OP);
                }
                catch (SshException)
                {
                    // wait few ms, before checking alive
                    Thread.Sleep(TALDARENConnectConstants.REBOOT_MSWAIT_BETWEEN_OP);
                }
                // Gateway Exception case
                catch (GatewayException e)
                {
                    throw new GatewayException(e.Message);
                }
                //Unknown Exception
                catch (Exception e)
                {
                    throw new GatewayException("Unknown Error during reboot: " + e);
                }
            } while (isAlive == false);

            // disconnect line
            sshGatewayClient.Disconnect();

        }
        /// <summary>
        /// From proxyConfiguration, generate ssh command launch on machine
        /// </summary>
        /// <param name="configuration">configuration of proxy</param>
        /// <returns></returns>
        public string GenerateSshProxyCommand(GatewayProxyConfiguration configuration)
        {
            // Builds "setProxy.sh [user:pass@]address:port [noproxy,list]". When hasProxy is false
            // the script gets no arguments.
            StringBuilder proxyCmd = new StringBuilder(TALDARENConnectConstants.SSH_SET_PROXY_COMMAND);
            // has proxy?
            if (configuration.hasProxy)
            {

                //username && password
                if (!string.IsNullOrWhiteSpace(configuration.username) && !string.IsNullOrWhiteSpace(configuration.password))
                    proxyCmd.Append(ShellQuote(configuration.username)).Append(":").Append(ShellQuote(configuration.password)).Append("@");
                //address
                proxyCmd.Append(ShellQuote(configuration.address)).Append(":").Append(configuration.port).Append(" ");

                // noproxies
                if (configuration.noproxyAddresses != null)
                {
                    // The no-proxy list is joined with commas and quoted as a single argument; an
                    // empty list still appends ''.
                    proxyCmd.Append(ShellQuote(string.Join(",", configuration.noproxyAddresses)));
                }
            }

            return proxyCmd.ToString();
        }

        /// <summary>
        /// From network configuration, generate ssh commande launch on machine
        /// </summary>
        /// <param name="configuration">configuration of network</param>
        /// <returns></returns>
        public string GenerateSshNetworkCommand(GatewayNetworkConfiguration configuration)
        {

            StringBuilder networkCmd = new StringBuilder(TALDARENConnectConstants.SSH_SET_NETWORK_COMMAND);

            // has dhcp?
            if (configuration.hasDhcp)
            {
                networkCmd.Append("DHCP");
            }
            //or Static
            else
            {
                IPNetwork ipNetwork = IPNetwork.Parse(configuration.ipAddress, configuration.netMaskAddress);
                // The address and gateway values are appended without ShellQuote, unlike the proxy
                // and DNS suffix values.
                networkCmd.Append(configuration.ipAddress).Append("/").Append(ipNetwork.Cidr).Append(" ");

                // default Gateway
                if (configuration.defaultGatewayAddress != null)
                    networkCmd.Append(configuration.defaultGatewayAddress);
            }

            // With DHCP the command is "setNetwork.sh DHCP"; in the static case a null default
            // gateway leaves a trailing space after the CIDR.
            return networkCmd.ToString();
        }

        /// <summary>
        /// From network configuration, generate ssh command for DNS Ip adresses update
        /// </summary>
        /// <param name="configuration">Network configure to update</param>
        /// <returns></returns>
        public string GenerateSshDnsCommand(GatewayNetworkConfiguration configuration)
        {
            StringBuilder dnsCmd = new StringBuilder(TALDARENConnectConstants.SSH_SET_DNSIP_COMMAND);

            // dns ip addresses 
            if (configuration.dnsAddresses != null)
                dnsCmd.Append(string.Join(",", configuration.dnsAddresses));

            // A null list yields the bare script command with no argument.
            return dnsCmd.ToString();

        }

        /// <summary>
        /// From network configuration, generate ssh command for DNS suffix update
        /// </summary>
        /// <param name="configuration">Network configure to update</param>
        /// <returns></returns>
        public string GenerateSshDnsSuffxCommand(GatewayNetworkConfiguration configuration)
        {
            StringBuilder dnsCmd = new StringBuilder(TALDARENConnectConstants.SSH_SET_DNSSUFFIX_COMMAND);

            // prefixes 
            if (configuration.dnsPrefixes != null)
                dnsCmd.Append(ShellQuote(string.Join(",", configuration.dnsPrefixes)));

            // The suffix list goes out as one quoted comma-separated argument, or no argument when
            // null.
            return dnsCmd.ToString();
        }

        /// <summary>
        /// Quote a value so that the remote shell reads it as plain text
        /// </summary>
        /// <param name="value">value to quote</param>
        /// <returns></returns>
        private static string ShellQuote(object value)
        {
            // Convert.ToString turns null into an empty string, so a null value becomes ''.
            string text = Convert.ToString(value);
            // Wraps the value in single quotes and rewrites each inner quote as '\'' (close,
            // escaped quote, reopen); e.g. it's becomes 'it'\''s'.
            return "'" + text.Replace("'", "'\\''") + "'";
        }
    }
}
