// Part of the System.Management stand-in: the WMI host itself. It reads the class instances from the XML file
// named by SYSTEMUPDATE_WMI_FILE (<wmi><Win32_X><Prop type="uint32">3</Prop>...</Win32_X>...</wmi>) and answers
// "SELECT props|* FROM Class [WHERE ...]", "ASSOCIATORS OF {path} [WHERE AssocClass = X]" and object paths.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace System.Management
{
    internal static class WmiRepository
    {
        internal const string FileVariable = "SYSTEMUPDATE_WMI_FILE";

        internal static List<ManagementObject> Query(string wql)
        {
            List<ManagementObject> all = Load();
            WqlParser parser = new WqlParser(wql);
            List<ManagementObject> result = new List<ManagementObject>();
            if (parser.AcceptWord("ASSOCIATORS"))
            {
                parser.ExpectWord("OF");
                parser.Expect("{");
                ManagementObject source = Find(all, parser);
                parser.Expect("}");
                string assocClass = null, resultClass = null;
                if (parser.AcceptWord("WHERE"))
                {
                    while (!parser.AtEnd)
                    {
                        bool assoc = parser.AcceptWord("AssocClass");
                        if (!assoc) parser.ExpectWord("ResultClass");
                        parser.Expect("=");
                        if (assoc) assocClass = parser.Name(); else resultClass = parser.Name();
                    }
                }
                foreach (ManagementObject link in all)
                {
                    if (assocClass != null && !Same(link.ClassName, assocClass)) continue;
                    List<ManagementObject> ends = new List<ManagementObject>();
                    foreach (PropertyData p in link.Properties.Items)
                    {
                        ManagementObject end = p.Value is string ? TryFind(all, (string)p.Value) : null;
                        if (end != null) ends.Add(end);
                    }
                    if (!ends.Contains(source)) continue;
                    foreach (ManagementObject end in ends)
                    {
                        if (end != source && !result.Contains(end) && (resultClass == null || Same(end.ClassName, resultClass))) result.Add(end);
                    }
                }
                return result;
            }

            parser.ExpectWord("SELECT");
            List<string> selected = null;
            if (!parser.Accept("*"))
            {
                selected = new List<string>();
                do selected.Add(parser.Name()); while (parser.Accept(","));
            }
            parser.ExpectWord("FROM");
            string className = parser.Name();
            Func<ManagementBaseObject, bool> where = parser.AcceptWord("WHERE") ? parser.Condition() : o => true;
            if (!parser.AtEnd) throw new ManagementException("Invalid query");

            // The class's properties: every property any of its instances names, in file order (a class the file lacks has no instances).
            List<string> schema = new List<string>();
            List<ManagementObject> instances = all.FindAll(o => Same(o.ClassName, className));
            foreach (ManagementObject o in instances)
            {
                foreach (PropertyData p in o.Properties.Items)
                {
                    if (schema.FindIndex(n => Same(n, p.Name)) < 0) schema.Add(p.Name);
                }
            }
            List<string> columns = new List<string>();
            foreach (string name in selected ?? schema)
            {
                int i = schema.FindIndex(n => Same(n, name));
                if (i < 0 && instances.Count > 0) throw new ManagementException("Invalid query");
                columns.Add(i < 0 ? name : schema[i]);
            }
            foreach (string name in parser.Names)
            {
                if (instances.Count > 0 && schema.FindIndex(n => Same(n, name)) < 0) throw new ManagementException("Invalid query");
            }
            foreach (ManagementObject o in instances)
            {
                if (!where(o)) continue;
                ManagementObject row = new ManagementObject();
                row.ClassName = o.ClassName;
                foreach (string column in columns)
                {
                    PropertyData p = o.Properties.Items.Find(d => Same(d.Name, column));
                    row.Properties.Add(column, p == null ? null : p.Value);
                }
                result.Add(row);
            }
            return result;
        }

        // The instance an object path names, e.g. win32_logicaldisk.deviceid="C:".
        internal static ManagementObject GetByPath(string path)
        {
            ManagementObject found = TryFind(Load(), path);
            if (found == null) throw new ManagementException("Not found");
            return found;
        }

        private static ManagementObject TryFind(List<ManagementObject> all, string path)
        {
            if (path.StartsWith(@"\\") && path.IndexOf(':') > 0) path = path.Substring(path.IndexOf(':') + 1);
            try
            {
                WqlParser parser = new WqlParser(path);
                ManagementObject found = Find(all, parser);
                return parser.AtEnd ? found : null;
            }
            catch (ManagementException)
            {
                return null;
            }
        }

        private static ManagementObject Find(List<ManagementObject> all, WqlParser parser)
        {
            List<KeyValuePair<string, string>> keys = new List<KeyValuePair<string, string>>();
            string className = parser.Path(keys);
            foreach (ManagementObject o in all)
            {
                if (Same(o.ClassName, className) && keys.TrueForAll(k => o.Properties.Items.Exists(p => Same(p.Name, k.Key) && p.Value != null && Same(Convert.ToString(p.Value, CultureInfo.InvariantCulture), k.Value))))
                {
                    return o;
                }
            }
            throw new ManagementException("Not found");
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static List<ManagementObject> Load()
        {
            string file = Environment.GetEnvironmentVariable(FileVariable);
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                throw new ManagementException("No WMI instance file: set " + FileVariable);
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            List<ManagementObject> all = new List<ManagementObject>();
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (!(node is XmlElement)) continue;
                ManagementObject o = new ManagementObject();
                o.ClassName = node.LocalName;
                foreach (XmlNode property in node.ChildNodes)
                {
                    if (property is XmlElement) o.Properties.Add(property.LocalName, Value((XmlElement)property));
                }
                all.Add(o);
            }
            return all;
        }

        // A property's value typed as WMI gives it (type attribute, default string; "T[]" holds <v> items; empty = null).
        private static object Value(XmlElement e)
        {
            string type = e.HasAttribute("type") ? e.GetAttribute("type") : "string";
            if (type.EndsWith("[]"))
            {
                XmlNodeList items = e.SelectNodes("v");
                if (items.Count == 0) return null;
                Type itemType = ClrType(type.Substring(0, type.Length - 2));
                Array array = Array.CreateInstance(itemType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(Convert.ChangeType(items[i].InnerText, itemType, CultureInfo.InvariantCulture), i);
                }
                return array;
            }
            if (e.InnerText.Length == 0) return null;
            return Convert.ChangeType(e.InnerText, ClrType(type), CultureInfo.InvariantCulture);
        }

        private static Type ClrType(string type)
        {
            switch (type.ToLowerInvariant())
            {
                case "string": case "datetime": case "ref": return typeof(string);
                case "boolean": return typeof(bool);
                case "uint8": return typeof(byte);
                case "sint8": return typeof(sbyte);
                case "uint16": return typeof(ushort);
                case "sint16": return typeof(short);
                case "uint32": return typeof(uint);
                case "sint32": return typeof(int);
                case "uint64": return typeof(ulong);
                case "sint64": return typeof(long);
                case "real32": return typeof(float);
                case "real64": return typeof(double);
                default: throw new ManagementException("Type mismatch: " + type);
            }
        }
    }
}
