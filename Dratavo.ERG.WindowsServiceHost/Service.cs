/*
 * Hosts the proxy server as a Windows service named "DRATAVO surf ERG". The constructor reads the
 * configuration once, and OnStart then creates the trace logger, adds the registry entry and
 * starts a ProxyServer on the configured port and address. If startup throws, the error goes to
 * the trace log when one exists and then to the Application event log, and the service stops
 * itself.
 */
#region Usings

using System;
using System.Diagnostics;
using System.Configuration.Install;
using System.ServiceProcess;

using Dratavo.ERG.Server;
using Dratavo.ERG.Server.Utils;
using Dratavo.Diagnostics;
using System.Threading;
using Dratavo.ERG.Server.Server;
using Dratavo.ERG.Server.Configuration;
using System.ComponentModel;
using Dratavo.ERG.Common;
using Dratavo.ERG.Server.Implementation;

#endregion

namespace Dratavo.ERG.WindowsServiceHost
{
    public class Service : ServiceBase
    {
        private ConfigurationReader config = null;

        /// <summary>
        /// Null until StartServer assigns it, so calls made before that point receive null.
        /// </summary>
        private IProgramTrace logger;

        private IContainer components = null;

        public Service()
        {
            config = ConfigurationReader.GetInstance();
            InitializeComponent();
        }
       
        protected override void OnStart(string[] args)
        {
            // On the first start the logger is still null here, because StartServer assigns it.
            LogHelper.LogVerboseInfo(true, logger, null);
            StartServer();
            LogHelper.LogVerboseInfo(false, logger, null);
        }
        protected override void OnStop()
        { }

        private void StartServer()
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            bool isExitable = false;
            string eMessage = string.Empty;

            try
            {
                // Assigned inside the try, so the catch blocks use logger?. in case this call
                // itself failed and the logger was never assigned.
                logger = ProgramTrace.GetInstance(config);

                var registry = TCPRegistry.GetInstance();

                // Runs before the server is created, so the registry entry exists even if
                // ProxyServer construction or Start then throws.
                registry.AddResigtryEntry(logger, config);

                ProxyServer server = new ProxyServer(logger);
                server.ForceUtf8 = false;

                server.Start(config.Port, config.IpAddress, config);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                logger?.Write(Dratavo.Diagnostics.TraceLevel.Error, string.Empty, ex.GetMessageForException());
                eMessage = ex.Message;
                System.Threading.Thread.Sleep(2000);
                isExitable = true;
            }
            catch (System.OutOfMemoryException ex)
            {
                logger?.Write(Dratavo.Diagnostics.TraceLevel.Error, string.Empty, ex.GetMessageForException());
                eMessage = ex.Message;
                System.Threading.Thread.Sleep(2000);
                isExitable = true;
            }
            catch (Exception ex)
            {
                logger?.Write(Dratavo.Diagnostics.TraceLevel.Error, "", ex.GetMessageForException());
                eMessage = ex.Message;
                System.Threading.Thread.Sleep(2000);
                isExitable = true;
            }
           
            // Every catch sets isExitable, so any startup exception ends here. The message goes to
            // the event log, a second 2-second pause follows, and the service requests its own
            // stop, about 4 seconds after the failure.
            if (isExitable)
            {
                LogInEvenViewr(eMessage);
                System.Threading.Thread.Sleep(2000);
                this.Stop();
            }

            LogHelper.LogVerboseInfo(false, logger, null);
        }   

        private void LogInEvenViewr(string message)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            string sourceName = "DRATAVO surf ERG";
            string logName = "Application";
            if (!EventLog.SourceExists(sourceName))
            {
                EventLog.CreateEventSource(sourceName, logName);
            }

            // The configured port is used as the event ID, so port 8080 is logged as event ID
            // 8080. The entry is always written with type Error.
            EventLog.WriteEntry(sourceName, message, EventLogEntryType.Error, config.Port);
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "DRATAVO surf ERG";
        }
    }
}
