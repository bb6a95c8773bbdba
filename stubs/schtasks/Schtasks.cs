// Stands in for the Windows Task Scheduler command schtasks.exe: /Create /TN name /XML file [/F], /Delete /TN name [/F],
// /Change /TN name /ENABLE|/DISABLE. Tasks are kept as their XML in a store folder:
// $SCHTASKS_STORE, else "tasks" beside this exe; "FOLDER\Name" is stored as <store>/FOLDER/Name.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Schtasks
{
    internal static class Schtasks
    {
        private const string TaskNs = "http://schemas.microsoft.com/windows/2004/02/mit/task";

        private static int Main(string[] args)
        {
            // The verb comes first; /TN and /Create's /XML take a value (a Linux path starts with "/" too).
            string verb = args.Length > 0 ? args[0].TrimStart('/').ToUpperInvariant() : string.Empty;
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < args.Length; i++)
            {
                string option = args[i].TrimStart('/').ToUpperInvariant();
                bool hasValue = option == "TN" || (option == "XML" && verb == "CREATE");
                options[option] = hasValue && i + 1 < args.Length ? args[++i] : null;
            }
            string store = Environment.GetEnvironmentVariable("SCHTASKS_STORE");
            if (string.IsNullOrEmpty(store)) store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tasks");
            string name;
            options.TryGetValue("TN", out name);
            string file = name == null ? null : Path.Combine(store, name.Trim('\\').Replace('\\', Path.DirectorySeparatorChar) + ".xml");
            try
            {
                if (verb == "CREATE") return Create(name, file, options);
                if (file == null) return Fail("Invalid syntax. Mandatory option 'TN' is missing.");
                if (!File.Exists(file)) return Fail("The system cannot find the file specified.");
                if (verb == "DELETE")
                {
                    File.Delete(file);
                    return Success("The scheduled task \"" + name + "\" was successfully deleted.");
                }
                if (verb == "CHANGE" && (options.ContainsKey("ENABLE") || options.ContainsKey("DISABLE")))
                {
                    var doc = new XmlDocument();
                    doc.Load(file);
                    var settings = Child(doc.DocumentElement, "Settings");
                    Child(settings, "Enabled").InnerText = options.ContainsKey("ENABLE") ? "true" : "false";
                    doc.Save(file);
                    return Success("The parameters of scheduled task \"" + name + "\" have been changed.");
                }
                return Fail("Invalid syntax.");
            }
            catch (Exception e)
            {
                return Fail(e.Message);
            }
        }

        private static int Create(string name, string file, Dictionary<string, string> options)
        {
            string xml;
            if (file == null || !options.TryGetValue("XML", out xml) || xml == null) return Fail("Invalid syntax. Mandatory options 'TN' and 'XML' are needed.");
            if (File.Exists(file) && !options.ContainsKey("F")) return Fail("Cannot create a file when that file already exists.");
            var doc = new XmlDocument();
            try
            {
                doc.Load(xml);
            }
            catch (XmlException e)
            {
                return Fail("The task XML is malformed. " + e.Message);
            }
            if (doc.DocumentElement.LocalName != "Task" || doc.DocumentElement.NamespaceURI != TaskNs) return Fail("The task XML is malformed.");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            doc.Save(file);
            return Success("The scheduled task \"" + name + "\" has successfully been created.");
        }

        private static XmlElement Child(XmlElement parent, string name)
        {
            var child = parent[name, TaskNs];
            return child ?? (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name, TaskNs));
        }

        private static int Success(string message)
        {
            Console.WriteLine("SUCCESS: " + message);
            return 0;
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine("ERROR: " + message);
            return 1;
        }
    }
}
