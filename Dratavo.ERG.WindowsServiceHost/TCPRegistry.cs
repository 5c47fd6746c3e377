namespace Dratavo.ERG.Server.Utils
{
    using System.Collections;
    using System.Linq;
    using Dratavo.Diagnostics;
    using Dratavo.ERG.Server.Configuration;
    using Microsoft.Win32;

    /// <summary>
    /// Keeps the proxy's port reserved in the TCP/IP parameters: the multi-string value
    /// ReservedPorts, whose entries read like "8080-8080".
    /// </summary>
    public class TCPRegistry
    {
        private const string ParametersKey = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters";
        private const string ReservedPorts = "ReservedPorts";

        private static TCPRegistry instance;

        private TCPRegistry()
        {
        }

        /// <summary>
        /// Get the singleton instance
        /// </summary>
        public static TCPRegistry GetInstance()
        {
            if (instance == null)
            {
                instance = new TCPRegistry();
            }

            return instance;
        }

        /// <summary>
        /// Adds the configured port's entry when it is not there yet
        /// </summary>
        public void AddResigtryEntry(IProgramTrace logger, ConfigurationReader config)
        {
            string entry = Entry(config);
            string[] ports = ReadReservedPorts();
            if (ports.Contains(entry))
            {
                logger.Write(TraceLevel.Info, "TCPRegistry", "Reserved port " + entry + " is already registered");
                return;
            }

            WriteReservedPorts(ports.Concat(new[] { entry }).ToArray());
            logger.Write(TraceLevel.Info, "TCPRegistry", "Reserved port " + entry + " registered");
        }

        /// <summary>
        /// Puts the reserved ports as they are now into the installer's saved state
        /// </summary>
        public void SaveInitRegistryState(IDictionary savedState)
        {
            savedState[ReservedPorts] = ReadReservedPorts();
        }

        /// <summary>
        /// Takes the configured port's entry out, leaving the other entries
        /// </summary>
        public void RemoveResigtryEntry(ConfigurationReader config)
        {
            string entry = Entry(config);
            WriteReservedPorts(ReadReservedPorts().Where(port => port != entry).ToArray());
        }

        private static string Entry(ConfigurationReader config)
        {
            return config.Port + "-" + config.Port;
        }

        private static string[] ReadReservedPorts()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ParametersKey))
            {
                return (key == null ? null : key.GetValue(ReservedPorts) as string[]) ?? new string[0];
            }
        }

        private static void WriteReservedPorts(string[] ports)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ParametersKey))
            {
                key.SetValue(ReservedPorts, ports, RegistryValueKind.MultiString);
            }
        }
    }
}
