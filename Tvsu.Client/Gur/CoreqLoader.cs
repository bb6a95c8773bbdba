using System;
using System.IO;
using System.Xml.XPath;
using Tvsu.Util.Log;

namespace Tvsu.Gur
{
    public class CoreqLoader
    {
        string file;
        XPathDocument doc = null;
        string[] coreqNames = null;
        public CoreqLoader(string decriptorPath)
        {
            file = decriptorPath;
            LoadDescriptorCoreqs();
        }
        static Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;

        public string[] CoreqNames
        {
            get
            {
                return coreqNames;
            }
        }
        private void LoadDescriptorCoreqs()
        {
            FileInfo fi = new FileInfo(file); 
            if (fi.Exists)            
            {
                doc = new XPathDocument(file);
                XPathNavigator[] values = GetMultipleValues("//_Coreq");
                coreqNames = new string[values.Length];
                for (int k = 0; k < values.Length; k++)
                {
                    coreqNames[k] = values[k].GetAttribute("name", values[k].NamespaceURI);
                }
            }
            else
            {
                logger.Severe("can not find descriptor!");
            }
        }

        private XPathNavigator[] GetMultipleValues(string xPath)
        {
            XPathNavigator nav = doc.CreateNavigator();
            XPathExpression xpe = nav.Compile(xPath);
            XPathNodeIterator iter = nav.Select(xpe);
            XPathNavigator[] keys = new XPathNavigator[iter.Count];
            int i;
            while (iter.CurrentPosition < iter.Count)
            {
                iter.MoveNext();
                i = iter.CurrentPosition;
                XPathNavigator key = iter.Current.Clone();
                keys[i - 1] = key;
            }
            return keys;
        }

        public static void Main(string[] args)
        {
            CoreqLoader f = new CoreqLoader(@"D:\coreq\pBE4B_Package A\pBE4B_Package A.xml");
            string[] cps = f.CoreqNames;
        }

    }
}
