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
        /// Entry point. The arguments are the package folder, optionally followed by '@' and more
        /// text. Nothing is done and nothing is logged when the settings file is absent from that
        /// folder.
        /// </summary>
        static void Main(string[] args)
        {
           
            Logging logger = Logging.GetInstance(Source.App);
            string str = string.Empty;
            try
            {

            // Arguments are rejoined with spaces so a folder path split by the shell at spaces
            // comes back whole. Only the part before the first '@' is used, and with no '@' the
            // whole string is the folder. For example, "C:\My" "Pkg@x" gives "C:\My Pkg".
            string package = string.Join(" ", args);
            string[] parameter = package.Split('@');
            string esppath = parameter[0];
                string iniFilePath = esppath + "\\InstalledLocation.ini";
            string dratavoSearchFolder1 = string.Empty;
            if (File.Exists(iniFilePath))
            {
                    // The file content, without surrounding newlines or spaces, is the install folder.
                    dratavoSearchFolder1 = File.ReadAllText(iniFilePath).Trim();

                    // Any previous copy of the plugin is removed first, so the copy below always
                    // places the package's build.
                    FileInfo existingFile = new FileInfo(dratavoSearchFolder1 + @"\bin\IISWebDAVPlugin.dll");
                    if (existingFile.Exists)
                        existingFile.Delete();

                    string destPath = dratavoSearchFolder1 + "\\bin";
                    string SourcePath = esppath + "\\IISWebDAVPlugin.dll";
                    bool isExists = System.IO.Directory.Exists(destPath);
                    if (!isExists)
                    {
                        str += DateTime.Now + " Path does not exist." + "Creating new path" + Environment.NewLine;
                        System.IO.Directory.CreateDirectory(destPath);
                    }
                    DirectoryInfo directoryToCopyTo = new DirectoryInfo(destPath);
                    FileInfo file4 = new FileInfo(destPath + "\\" + "IISWebDAVPlugin.dll");
                    // Overwrite is enabled, so an existing file of the same name is replaced
                    // rather than causing an exception.
                    File.Copy(SourcePath, destPath + "\\IISWebDAVPlugin.dll", true);

                    // A missing configuration file is created with just an empty configuration
                    // element, so the load below always finds a document root.
                    if (!File.Exists(dratavoSearchFolder1 + "\\web.config"))
                    {
                        str += DateTime.Now + " config file does not exist." + "Creating new config file" + Environment.NewLine;
                        var report = new XmlDocument();
                        XmlElement root = report.CreateElement("root");
                        XmlElement element1 = (XmlElement)report.CreateElement("configuration");
                        report.AppendChild(element1);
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

                        using (var outputStream1 = File.CreateText(dratavoSearchFolder1 + "\\web.config"))
                        using (var writer = XmlWriter.Create(outputStream1, settings))
                        {
                            // Only the document's content is written, so the file holds the
                            // configuration element preceded by the UTF-8 declaration the settings
                            // ask for.
                            report.WriteContentTo(writer);
                            writer.Close();
                        }
                        str += DateTime.Now + "Config file created and entries added" + Environment.NewLine;
                    }

                    XDocument xmlDoc = XDocument.Load(dratavoSearchFolder1 + "\\web.config");


                    var element =
                    (from el in xmlDoc.Descendants("system.webServer")
                     select el).FirstOrDefault();

                    if (element == null)
                    {
                        // This assumes a configuration element exists. If it does not, the Add
                        // call throws, and the exception is caught and logged below.
                        var xElement = xmlDoc.Descendants("configuration").Select(configNode => configNode).FirstOrDefault();
                        xElement.Add(new XElement("system.webServer"));
                        str += DateTime.Now + " webserver node entry added";
                    }

                    // The query is repeated so that element points at the system.webServer node
                    // just added when none existed.
                    element = (from el in xmlDoc.Descendants("system.webServer")
                               select el).FirstOrDefault();

                    var xElement1 = element;
                    // The first pass strips any existing handlers and modules sections and saves.
                    // The second pass then reloads the file and builds fresh sections, so each of
                    // these sections appears only once.
                    var handlersNode = xElement1.Element("handlers");
                    if (handlersNode != null)
                    {
                        str += DateTime.Now + " handler node entry removed" + Environment.NewLine;
                        handlersNode.Remove();
                    }

                    var modulesNode = xElement1.Element("modules");
                    if (modulesNode != null)
                    {
                        str += DateTime.Now + " modules node entry removed" + Environment.NewLine;
                        modulesNode.Remove();
                    }

                    xmlDoc.Save(dratavoSearchFolder1 + "\\web.config");

                    if (!File.Exists(dratavoSearchFolder1 + "\\web.config"))
                    {
                        var report = new XmlDocument();
                        XmlElement root = report.CreateElement("root");
                        XmlElement element1 = (XmlElement)report.CreateElement("configuration");
                        report.AppendChild(element1);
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

                        using (var outputStream1 = File.CreateText(dratavoSearchFolder1 + "\\web.config"))
                        using (var writer = XmlWriter.Create(outputStream1, settings))
                        {
                            report.WriteContentTo(writer);
                            writer.Close();
                        }
                    }

                    // The file is reloaded from disk, so the second pass works on exactly what the
                    // first pass saved.
                    xmlDoc = XDocument.Load(dratavoSearchFolder1 + "\\web.config");

                    element =
                    (from el in xmlDoc.Descendants("system.webServer")
                     select el).FirstOrDefault();

                    if (element == null)
                    {
                        var xElement = xmlDoc.Descendants("configuration").Select(configNode => configNode).FirstOrDefault();
                        xElement.Add(new XElement("system.webServer"));
                    }

                    element = (from el in xmlDoc.Descendants("system.webServer")
                               select el).FirstOrDefault();

                    xElement1 = element;
                    handlersNode = xElement1.Element("handlers");
                    if (handlersNode != null)
                        handlersNode.Remove();

                    // Under IIS rules, the remove entry clears any inherited handler named
                    // WebDAVSearchHandler before the new one is added. It must come before the add
                    // element within the section.
                    var node = new XElement("handlers");
                    var node1 = new XElement("remove");
                    node1.SetAttributeValue("name", "WebDAVSearchHandler");

                    var node2 = new XElement("add");
                    node2.SetAttributeValue("name", "NtfsSearchHttpHandler");
                    node2.SetAttributeValue("path", "*");
                    node2.SetAttributeValue("verb", "SEARCH");
                    node2.SetAttributeValue("type", "IISWebDAVPlugin.NtfsSearchHttpHandler");
                    node2.SetAttributeValue("resourceType", "Unspecified");
                    node2.SetAttributeValue("requireAccess", "None");
                    // The integratedMode precondition limits this handler to application pools
                    // running the integrated pipeline.
                    node2.SetAttributeValue("preCondition", "integratedMode");

                    node.Add(node1);
                    str += DateTime.Now + " WebDAVSearchHandler node entry added" + Environment.NewLine;
                    node.Add(node2);
                    // The new sections are appended as the last children of system.webServer.
                    xElement1.Add(node);


                    modulesNode = xElement1.Element("modules");
                    if (modulesNode != null)
                        modulesNode.Remove();

                    var nodeModule = new XElement("modules");
                    var nodecall = new XElement("add");
                    nodecall.SetAttributeValue("name", "RangeRequestHttpModule");
                    nodecall.SetAttributeValue("type", "IISWebDAVPlugin.RangeRequestHttpModule");
                    nodeModule.Add(nodecall);

                    xElement1.Add(nodeModule);
                    str += DateTime.Now + " modules node entry added" + Environment.NewLine;
                    // The file is saved only after both sections are added, so an exception
                    // between the two saves leaves the handlers and modules sections absent from
                    // the file.
                    xmlDoc.Save(dratavoSearchFolder1 + "\\web.config");
                    logger.WriteLog(str.TrimEnd(), LogSeverity.Information);
                }
        }
            catch (Exception ex)
        {
            // The logger receives the exception message, then the steps done so far and the stack
            // trace.
            str += DateTime.Now + "ERROR OCCURED " + ex.StackTrace + Environment.NewLine;
            logger.WriteLog(ex.Message + Environment.NewLine + str.TrimEnd(), LogSeverity.Error);
        }

        }
    }
}
