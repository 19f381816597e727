namespace Step.Config
{
    /// <summary>
    /// The settings Step runs with.
    /// </summary>
    public static class ServerConfig
    {
        /// <summary>
        /// The settings read at startup.
        /// </summary>
        public static StartupConfig ServerStartupConfig { get; set; } = new StartupConfig();
    }

    /// <summary>
    /// Startup settings.
    /// </summary>
    public class StartupConfig
    {
        /// <summary>
        /// Language given to new local users.
        /// </summary>
        public string Language { get; set; } = "en";

        /// <summary>
        /// Root password of the local gateway that GatewayController's parameterless constructor
        /// reaches; none is built in.
        /// </summary>
        public string GatewayPassword { get; set; } = "";
    }
}
