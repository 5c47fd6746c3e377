/*
 * Uninstalls a web feature from a site: the site folder is read from an ini file under the install
 * path given on the command line, the WebDAV plugin DLL is deleted from its bin folder, and the
 * handlers and modules sections are stripped from its web.config. The process returns 0 on success
 * and 1 when the ini file is missing or any step throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarnoDex.Common;
using System.Xml.Linq;

namespace UninstallApp
{
    public class Program
    {
        static int Main(string[] args)
        {
            var log = Logging.GetInstance(Source.WebFeatures);
            try
            {
                log.WriteLog("Uninstallation started", LogSeverity.Information);
                string arguments = string.Join(" ", args);
                // Arguments are rejoined with spaces first so a path split across args survives,
                // e.g. ["C:\Program", "Files\App@x"] gives "C:\Program Files\App".
                string installPath = arguments.Split('@')[0];
                string iniFilePath = installPath + "\\InstalledLocation.ini";
                string location = string.Empty;
                if (File.Exists(iniFilePath))
                {
                    log.WriteLog(string.Format("Text file : {0} exists", iniFilePath), LogSeverity.Information);
                    // The file content, without surrounding newlines or spaces, is the site folder.
                    location = File.ReadAllText(iniFilePath).Trim();

                    FileInfo webDAV = new FileInfo(location + "\\bin\\IISWebDAVPlugin.dll");
                    // The DLL is deleted before web.config is touched, so a later failure leaves
                    // the DLL gone but the config unchanged.
                    webDAV.Delete();
                    log.WriteLog(string.Format("Web DAV plugin : {0} deleted", webDAV), LogSeverity.Information);

                    XDocument xmlDoc = XDocument.Load(location + "\\web.config");

                    XElement systemWebServerNode = (from node in xmlDoc.Descendants("system.webServer") select node).FirstOrDefault();

                    if (systemWebServerNode == null)
                    {
                        XElement config = (from configNode in xmlDoc.Descendants("configuration") select configNode).FirstOrDefault();

                        XElement systemWebServer = new XElement("system.webServer");

                        config.Add(systemWebServer);
                    }
                    // Queried again so a system.webServer element created just above is found.
                    systemWebServerNode = (from node in xmlDoc.Descendants("system.webServer") select node).FirstOrDefault();
                    // The whole first handlers child is removed, not just individual entries.
                    XElement handlers = systemWebServerNode.Element("handlers");
                    if (handlers != null)
                    {
                        handlers.Remove();
                    }
                    log.WriteLog("Handlers removed", LogSeverity.Information);

                    XElement modules = systemWebServerNode.Element("modules");
                    if (modules != null)
                    {
                        modules.Remove();
                    }
                    log.WriteLog("Modules removed", LogSeverity.Information);

                    xmlDoc.Save(location + "\\web.config");
                    log.WriteLog("Uninstallation Successfull", LogSeverity.Information);
                    return 0;
                }

                // The ini file is missing, so nothing is changed.
                return 1;
            }
            catch(Exception ex)
            {
                log.WriteLog(ex.Message, LogSeverity.Error);
                return 1;
            }
        }
    }
}
