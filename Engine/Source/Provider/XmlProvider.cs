using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using Parser.Relative;
using Parser.Source;
using Parser.Util;
using Tuple = Parser.Relative.Tuple;

namespace Source.Provider
{
    class XmlProvider : IProvider
    {
        private string source;

        private string table;

        private string section;

        public XmlProvider(string src, string name)
        {
            source = src;
            string[] tokens = name.Split('.');
            if (tokens.Length == 2)
            {
                section = tokens[0];
                table = tokens[1];
            }
            else
                throw new SQLException("Illegal table name");
        }

        private Tuple LoadTuple(XmlReader reader, MetaData meta)
        {
            object[] items = new object[meta.GetColumnCount()];
            Parser.Item.NullItem n = new Parser.Item.NullItem();
            for (int i = 0; i < items.Length; i++)
                items[i] = n;
            int depth = reader.Depth;

            while (reader.Read() && reader.Depth > depth)
                if (reader.IsStartElement())
                    if (reader.Name.ToUpper().Equals("STR"))
                    {
                        string name = BuildFullName(reader.GetAttribute("ID"));
                        int idx = meta.getColumnIndex(name);
                        items[idx] = new Parser.Item.StringItem(reader.ReadString());
                    }
                    else if (reader.Name.ToUpper().Equals("ASC"))
                    {
                        string name = BuildFullName(reader.GetAttribute("ID"));
                        int idx = meta.getColumnIndex(name);
                        items[idx] = new Parser.Item.StringItem(reader.ReadString());
                    }
                    else if (reader.Name.ToUpper().Equals("DEC"))
                    {
                        string name = BuildFullName(reader.GetAttribute("ID"));
                        int idx = meta.getColumnIndex(name);
                        items[idx] = new Parser.Item.IntegerItem(int.Parse(reader.ReadString()));
                    }
                    else if (reader.Name.ToUpper().Equals("HEX"))
                    {
                        string name = BuildFullName(reader.GetAttribute("ID"));
                        int idx = meta.getColumnIndex(name);
                        items[idx] = new Parser.Item.IntegerItem(int.Parse(reader.ReadString(), System.Globalization.NumberStyles.HexNumber));
                    }
            List l = new Parser.Util.ArrayList();
            for (int i = 0; i < items.Length; i++)
                l.add(items[i]);
            return new Tuple(meta, l);
        }

        private string BuildFullName(string item)
        {
            StringBuilder name = new StringBuilder();
            name.Append(section).Append('.').Append(table).Append('.').Append(item);
            return Helper.ReplaceName(name.ToString());
        }

        private Relation InitRelation(XmlReader reader)
        {
            List items = new Parser.Util.ArrayList();
            Hashtable map = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            int depth = reader.Depth;
            int i = 0; // column number.
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.IsStartElement())
                    if (reader.Name.ToUpper().Equals("STR"))
                    {
                        string name = BuildFullName(reader.GetAttribute("ID"));
                        map.Add(name, new HeadInfo(name, Parser.Item.DataItem_Fields.DataItem_TYPE_STRING, i++));
                        items.add(new Parser.Item.StringItem(reader.ReadString()));
                    }
                    else if (reader.Name.ToUpper().Equals("ASC"))
                    {
                        string name = BuildFullName(reader.GetAttribute("ID"));
                        map.Add(name, new HeadInfo(name, Parser.Item.DataItem_Fields.DataItem_TYPE_STRING, i++));
                        items.add(new Parser.Item.StringItem(reader.ReadString()));
                    }
                    else if (reader.Name.ToUpper().Equals("DEC"))
                    {
                        string name = BuildFullName(reader.GetAttribute("ID"));
                        map.Add(name, new HeadInfo(name, Parser.Item.DataItem_Fields.DataItem_TYPE_INT, i++));
                        items.add(new Parser.Item.IntegerItem(int.Parse(reader.ReadString())));
                    }
                    else if (reader.Name.ToUpper().Equals("HEX"))
                    {
                        string name = BuildFullName(reader.GetAttribute("ID"));
                        map.Add(name, new HeadInfo(name, Parser.Item.DataItem_Fields.DataItem_TYPE_INT, i++));
                        items.add(new Parser.Item.IntegerItem(int.Parse(reader.ReadString(), System.Globalization.NumberStyles.HexNumber)));
                    }
            }
            MetaData metadata = new MetaData(map);
            Relation r = new Relation(metadata);
            r.addTuple(new Tuple(metadata, items));
            return r;
        }

        private Relation LoadTable(XmlReader reader, MetaData meta)
        {
            Relation r = new Relation(meta);
            while (reader.Read())
                if (reader.IsStartElement())
                    if (reader.Name.ToUpper().Equals("TABLE"))
                        if (Helper.ReplaceName(reader.GetAttribute("ID").ToUpper()).Equals(table.ToUpper()))
                        {
                            int depth = reader.Depth;
                            while (reader.Read() && reader.Depth > depth)
                                if (reader.Name.ToUpper().Equals("ROW"))
                                    if (meta.GetColumnCount() == 0)
                                    {
                                        r = InitRelation(reader);
                                        meta = r.getMetaData();
                                    }
                                    else
                                    {
                                        Tuple t = LoadTuple(reader, meta);
                                        r.addTuple(t);
                                    }
                            break;
                        }
            return r;
        }

        private MetaData LoadMetaTable(XmlReader reader)
        {
            Hashtable map = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

            while (reader.Read())
                if (reader.IsStartElement())
                    if (reader.Name.ToUpper().Equals("TABLE"))
                        if (Helper.ReplaceName(reader.GetAttribute("ID").ToUpper()).Equals(table.ToUpper()))
                        {
                            int depth = reader.Depth;
                            int i = 0;
                            while (reader.Read() && reader.Depth > depth)
                                if (reader.Name.ToUpper().Equals("ITEM"))
                                {
                                    string tName = reader.GetAttribute("ID");
                                    int tType = int.Parse(reader.GetAttribute("type"));
                                    string name = BuildFullName(tName);
                                    if (tType == Parser.Item.DataItem_Fields.DataItem_TYPE_HEX)
                                        tType = Parser.Item.DataItem_Fields.DataItem_TYPE_STRING;
                                    map.Add(name, new HeadInfo(name, tType, i++));
                                }
                            break;
                        }
            return new MetaData(map);
        }

        private MetaData GetMetaData()
        {

            MetaData meta = null;

            string metapath = "metadata.xml";
            XmlTextReader textReader = new XmlTextReader(metapath);
            textReader.DtdProcessing = DtdProcessing.Prohibit;
            using (XmlReader reader = textReader)
                while (reader.Read())
                    if (reader.IsStartElement())
                        if (reader.Name.ToUpper().Equals("SECTION"))
                            if (Helper.ReplaceName(reader.GetAttribute("ID").ToUpper()).Equals(section.ToUpper()))
                            {
                                meta = LoadMetaTable(reader);
                                break;
                            }
            if (meta == null)
                throw new SQLException("Section: " + section + " cannot be found");
            return meta;
        }

        public Relation GetRelation()
        {
            XmlTextReader textReader = new XmlTextReader(source);
            textReader.XmlResolver = null;
            XmlReader reader = textReader;
            MetaData meta = GetMetaData();
            Relation r = new Relation(meta);
            try
            {

                while (reader.Read())
                    if (reader.IsStartElement())
                        if (reader.Name.ToUpper().Equals("SECTION"))
                            if (Helper.ReplaceName(reader.GetAttribute("ID").ToUpper()).Equals(section.ToUpper()))
                            {
                                r = LoadTable(reader, meta);
                                break;
                            }
            }
            catch (XmlException x)
            {
                throw new SQLException("Bad datafile format :"+x.Message, Parser.Relative.SQLException.BAD_INSTRUCTION);
            }
            catch (FileNotFoundException)
            {
                throw new SQLException("Can not connect to Data Source", Parser.Relative.SQLException.BAD_CONNECTION);
            }
            finally
            {
                reader.Close();
            }
            return r;
        }
    }
}
