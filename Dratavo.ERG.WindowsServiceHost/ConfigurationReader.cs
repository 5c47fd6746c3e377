namespace Dratavo.ERG.Server.Configuration
{
    using System;
    using System.Configuration;
    using System.Net;
    using System.Reflection;
    using Dratavo.Diagnostics;

    /// <summary>
    /// Reads the service settings from the appSettings of the service's own config file. The file
    /// is opened by the assembly's location, so installer tools that load the assembly read the
    /// same values as the running service.
    /// </summary>
    public class ConfigurationReader
    {
        private static ConfigurationReader instance;

        private ConfigurationReader()
        {
            var settings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings;
            this.IpAddress = IPAddress.Parse(settings["IpAddress"].Value);
            this.Port = int.Parse(settings["Port"].Value);
            this.TraceLevel = (TraceLevel)Enum.Parse(typeof(TraceLevel), settings["TraceLevel"].Value);
        }

        /// <summary>
        /// Address the proxy listens on
        /// </summary>
        public IPAddress IpAddress { get; private set; }

        /// <summary>
        /// Port the proxy listens on, and the port kept reserved in the registry
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// The least severe level that is traced
        /// </summary>
        public TraceLevel TraceLevel { get; private set; }

        /// <summary>
        /// Get the singleton instance, reading the settings on the first call
        /// </summary>
        public static ConfigurationReader GetInstance()
        {
            if (instance == null)
            {
                instance = new ConfigurationReader();
            }

            return instance;
        }
    }
}
