/*
 * Installs a plugin DLL into a site's bin folder and rewrites that site's web.config to register a
 * SEARCH handler and a range-request module. The package folder comes from the command line. A
 * text file inside it gives the site folder. The config is edited in two load-edit-save passes:
 * the first removes any existing handlers and modules elements under system.webServer, and the
 * second adds fresh ones. Progress lines collect in one string that is logged once, as information
 * on success or as an error with the exception. If the ini file is missing, nothing is changed and
 * nothing is logged.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using GarnoDex.Common;
using System.Diagnostics;
namespace TestApp
{
    public class Program
    {
        /// <summary>
        /// All arguments are joined with spaces so that a path split across several arguments is
        /// rebuilt. For example, args {"C:\My", "Pkg@x"} become "C:\My Pkg@x", and the package path
        /// is "C:\My Pkg".
        /// </summary>
        static void Main(string[] args)
        {
           
            Logging logger = Logging.GetInstance(Source.App);
            // Timestamped progress lines are appended here and later written as a single log
            // entry, with the trailing newline trimmed.
            string steps = string.Empty;
            try
            {

            string package = string.Join(" ", args);
            string[] parts = package.Split('@');
            // Only the text before the first '@' is used. With no arguments, packagePath is empty
            // and the ini path becomes "\InstalledLocation.ini".
            string packagePath = parts[0];
                string iniFilePath = packagePath + "\\InstalledLocation.ini";
            string siteFolder = string.Empty;
            // Without the ini file, the whole install is skipped silently, because logging happens
            // only inside this block or in the catch.
            if (File.Exists(iniFilePath))
            {
                    // The file content, without surrounding newlines or spaces, is the install folder.
                    siteFolder = File.ReadAllText(iniFilePath).Trim();

                    // Any installed copy of the DLL is deleted before the new one is copied in.
                    FileInfo existingFile = new FileInfo(siteFolder + @"\bin\IISWebDAVPlugin.dll");
                    if (existingFile.Exists)
                        existingFile.Delete();

                    string destPath = siteFolder + "\\bin";
                    string sourcePath = packagePath + "\\IISWebDAVPlugin.dll";
                    // The bin folder is created first so that the copy below has a destination
                    // directory.
                    if (!System.IO.Directory.Exists(destPath))
                    {
                        steps += DateTime.Now + " Path does not exist." + "Creating new path" + Environment.NewLine;
                        System.IO.Directory.CreateDirectory(destPath);
                    }
                    // Passing true lets the copy replace a file of the same name at the
                    // destination.
                    File.Copy(sourcePath, destPath + "\\IISWebDAVPlugin.dll", true);

                    // A missing web.config is created holding only an empty configuration root, so
                    // the XDocument load below has a file and a root to attach system.webServer
                    // to.
                    if (!File.Exists(siteFolder + "\\web.config"))
                    {
                        steps += DateTime.Now + " config file does not exist." + "Creating new config file" + Environment.NewLine;
                        var webConfig = new XmlDocument();
                        XmlElement configurationElement = webConfig.CreateElement("configuration");
                        webConfig.AppendChild(configurationElement);
                        // The output is UTF-8 with an XML declaration and two-space indentation.
                        var settings = new XmlWriterSettings
                        {
                            Encoding = System.Text.Encoding.UTF8,
                            ConformanceLevel = ConformanceLevel.Document,
                            OmitXmlDeclaration = false,
                            CloseOutput = true,
                            Indent = true,
                            IndentChars = "  ",
                            NewLineHandling = NewLineHandling.Replace
                        };

                        using (var outputStream = File.CreateText(siteFolder + "\\web.config"))
                        using (var writer = XmlWriter.Create(outputStream, settings))
                        {
                            // WriteContentTo writes the document's children, here just the
                            // configuration element.
                            webConfig.WriteContentTo(writer);
                            writer.Close();
                        }
                        steps += DateTime.Now + "Config file created and entries added" + Environment.NewLine;
                    }

                    XDocument xmlDoc = XDocument.Load(siteFolder + "\\web.config");


                    // Descendants searches the whole document, so this picks the first
                    // system.webServer element at any depth, not only one directly under
                    // configuration.
                    var systemWebServer =
                    (from el in xmlDoc.Descendants("system.webServer")
                     select el).FirstOrDefault();

                    if (systemWebServer == null)
                    {
                        // If the file has no configuration element, configuration is null and Add
                        // throws; the catch block then logs the error.
                        var configuration = xmlDoc.Descendants("configuration").FirstOrDefault();
                        configuration.Add(new XElement("system.webServer"));
                        steps += DateTime.Now + " webserver node entry added";
                    }

                    // The query is repeated so that systemWebServer points at the system.webServer node
                    // just added when none existed.
                    systemWebServer = (from el in xmlDoc.Descendants("system.webServer")
                               select el).FirstOrDefault();

                    // Only direct handlers and modules children of the chosen system.webServer are
                    // removed.
                    var handlersNode = systemWebServer.Element("handlers");
                    if (handlersNode != null)
                    {
                        steps += DateTime.Now + " handler node entry removed" + Environment.NewLine;
                        handlersNode.Remove();
                    }

                    var modulesNode = systemWebServer.Element("modules");
                    if (modulesNode != null)
                    {
                        steps += DateTime.Now + " modules node entry removed" + Environment.NewLine;
                        modulesNode.Remove();
                    }

                    xmlDoc.Save(siteFolder + "\\web.config");

                    // If web.config is absent at this point, it is recreated with the same minimal
                    // configuration root as above.
                    if (!File.Exists(siteFolder + "\\web.config"))
                    {
                        var webConfig = new XmlDocument();
                        XmlElement configurationElement = webConfig.CreateElement("configuration");
                        webConfig.AppendChild(configurationElement);
                        var settings = new XmlWriterSettings
                        {
                            Encoding = System.Text.Encoding.UTF8,
                            ConformanceLevel = ConformanceLevel.Document,
                            OmitXmlDeclaration = false,
                            CloseOutput = true,
                            Indent = true,
                            IndentChars = "  ",
                            NewLineHandling = NewLineHandling.Replace
                        };

                        using (var outputStream = File.CreateText(siteFolder + "\\web.config"))
                        using (var writer = XmlWriter.Create(outputStream, settings))
                        {
                            webConfig.WriteContentTo(writer);
                            writer.Close();
                        }
                    }

                    // The second pass reloads the file from disk and repeats the lookup, adding
                    // system.webServer if needed and removing any handlers element before building
                    // new ones.
                    xmlDoc = XDocument.Load(siteFolder + "\\web.config");

                    systemWebServer =
                    (from el in xmlDoc.Descendants("system.webServer")
                     select el).FirstOrDefault();

                    if (systemWebServer == null)
                    {
                        var configuration = xmlDoc.Descendants("configuration").FirstOrDefault();
                        configuration.Add(new XElement("system.webServer"));
                    }

                    systemWebServer = (from el in xmlDoc.Descendants("system.webServer")
                               select el).FirstOrDefault();

                    handlersNode = systemWebServer.Element("handlers");
                    if (handlersNode != null)
                        handlersNode.Remove();

                    // The new handlers element holds a remove entry for WebDAVSearchHandler
                    // followed by an add entry. In IIS configuration, entries are applied in
                    // order, so the remove comes before the add.
                    var handlers = new XElement("handlers");
                    var removeHandler = new XElement("remove");
                    removeHandler.SetAttributeValue("name", "WebDAVSearchHandler");

                    // The add entry maps the SEARCH verb on every path ("*") to
                    // IISWebDAVPlugin.NtfsSearchHttpHandler, and it applies only in integrated
                    // pipeline mode.
                    var addHandler = new XElement("add");
                    addHandler.SetAttributeValue("name", "NtfsSearchHttpHandler");
                    addHandler.SetAttributeValue("path", "*");
                    addHandler.SetAttributeValue("verb", "SEARCH");
                    addHandler.SetAttributeValue("type", "IISWebDAVPlugin.NtfsSearchHttpHandler");
                    addHandler.SetAttributeValue("resourceType", "Unspecified");
                    addHandler.SetAttributeValue("requireAccess", "None");
                    addHandler.SetAttributeValue("preCondition", "integratedMode");

                    handlers.Add(removeHandler);
                    steps += DateTime.Now + " WebDAVSearchHandler node entry added" + Environment.NewLine;
                    handlers.Add(addHandler);
                    // The rebuilt handlers element is appended as the last child of
                    // system.webServer.
                    systemWebServer.Add(handlers);


                    modulesNode = systemWebServer.Element("modules");
                    if (modulesNode != null)
                        modulesNode.Remove();

                    // The modules element is rebuilt with a single add entry registering
                    // IISWebDAVPlugin.RangeRequestHttpModule.
                    var modules = new XElement("modules");
                    var addModule = new XElement("add");
                    addModule.SetAttributeValue("name", "RangeRequestHttpModule");
                    addModule.SetAttributeValue("type", "IISWebDAVPlugin.RangeRequestHttpModule");
                    modules.Add(addModule);

                    systemWebServer.Add(modules);
                    steps += DateTime.Now + " modules node entry added" + Environment.NewLine;
                    // The second save writes both rebuilt elements to web.config before the
                    // success log entry is written.
                    xmlDoc.Save(siteFolder + "\\web.config");
                    logger.WriteLog(steps.TrimEnd(), LogSeverity.Information);
                }
        }
            catch (Exception ex)
        {
            // The logger receives the exception message, then the steps done so far and the stack
            // trace.
            steps += DateTime.Now + "ERROR OCCURED " + ex.StackTrace + Environment.NewLine;
            // The exception is not rethrown, so the program ends normally after logging even when
            // the copy or the config edit failed partway.
            logger.WriteLog(ex.Message + Environment.NewLine + steps.TrimEnd(), LogSeverity.Error);
        }

        }
    }
}
