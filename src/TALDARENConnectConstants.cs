namespace Step.TellaNia
{
    /// <summary>
    /// Constants used by TaldarenConnect. Could change between version
    /// </summary>
    public static class TALDARENConnectConstants
    {
        public const string IP_ADDR_LABEL           = "IP_ADDRESS=";
        public const string GATEWAY_LABEL           = "DEFAULT_GATEWAY=";
        public const string DNSIP_LABEL             = "DNS_IP=";
        public const string DNSPREFIX_LABEL         = "DNS_SUFFIX=";
        public const string PROXY_ADDR_LABEL        = "PROXY=";
        public const string NO_PROXY_LABEL          = "NO_PROXY=";

        public const string UNDEF_VALUE            = "none";
        public const string CONNECTION_OK_VALUE    = "OK";
        public const string CONNECTION_NOWEB_VALUE = "NO_WEB";
        public const string CONNECTION_NOPORT_VALUE= "NO_PORTS";
        /// <summary>
        /// Total time budget in minutes for SendSSHReboot, shared by the down and back-up phases.
        /// </summary>
        public const int REBOOT_MINUTES_MAX        = 2; // 2 minutes
        /// <summary>
        /// Milliseconds paused between reboot probes.
        /// </summary>
        public const int REBOOT_MSWAIT_BETWEEN_OP  = 500; // 500 ms

        public const string ADMIN_COMMAND                               = "sudo ";
        /// <summary>
        /// Script commands end with a space so arguments can be appended directly.
        /// </summary>
        public const string SSH_SET_PROXY_COMMAND                       = "sudo ./setProxy.sh ";
        public const string SSH_SET_DNSIP_COMMAND                       = "sudo ./setDnsIp.sh ";
        public const string SSH_SET_DNSSUFFIX_COMMAND                   = "sudo ./setDnsSuffix.sh ";
        public const string SSH_SET_NETWORK_COMMAND                     = "sudo ./setNetwork.sh ";

        public const string SSH_GET_NETWORK_COMMAND                     = "sudo ./getNetworkConfiguration.sh ";
        public const string SSH_GET_PROXY_COMMAND                       = "sudo ./getProxyConfiguration.sh ";
        public const string SSH_TEST_CONNECTION_COMMAND                 = "sudo ./testConnection.sh ";
        /// <summary>
        /// The reboot delay in seconds is appended to this command; SendSSHReboot sleeps that delay
        /// plus five seconds before its first probe.
        /// </summary>
        public const string SSH_GW_REBOOT_COMMAND                       = "sudo ./gatewayReboot.sh ";

        public const string YAML_CONFIG_FILE                            = "./example-mconnect.conf.yaml";
    }



    /// <summary>
    /// To know end to end connection status
    /// </summary>
    public enum GatewayConnectionStatus
    {
        /// <summary>
        /// End To End connection  working
        /// </summary>
        OK,
        /// <summary>
        /// End to End connection have problem to access WEB
        /// </summary>
        WEB_ERROR,
        /// <summary>
        /// End to End Connection have problem to access Port
        /// </summary>
        PORT_ERROR
    }
}
