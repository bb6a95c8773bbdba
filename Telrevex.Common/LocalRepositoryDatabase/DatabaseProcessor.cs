/*
 * Reads the repository's database XML and turns each matching package element into a Descriptor.
 * getDescriptors opens the file, reads the root version and cloud attributes, and picks one of
 * four XPath queries by content mode and schema version. It runs that query with a custom context
 * that supplies a case-insensitive telrevex:equals function. GetDescriptor then reads each matched
 * package's child elements and keeps the descriptor only if one of its System entries matches the
 * machine type and operating system. DataEvent reports the position and total as packages are
 * read.
 */
using System;
using System.Collections;
using System.Xml.XPath;
using Telrevex.Helpcenter.Quest;
using Telrevex.Util;

namespace Telrevex.LocalRepositoryDatabase
{
	/// <summary>
	/// Access to database.
	/// </summary>
    public class DatabaseProcessor
    {
        private const string DATABASE = "Database";
        private const string PACKAGE = "Package";
        private const string SYSTEM_COMPATIBILITY = "SystemCompatibility";
        private const string VERSION = "Version";
        private const string RELEASE_DATE = "ReleaseDate";
        private const string SIZE = "Size";
        private const string URL = "URL";
        private const string LOCAL_PATH = "LocalPath";
        private const string TRANSFER_MODE = "TransferMode";
        private const string SAVE_MODE = "Mode";
        private const string SYSTEM = "System";
        private const string FILE_NAME = "FileName";
        private const string DISPLAY_LICENSE = "DisplayLicense";
        private const string DESCRIPTION = "description";
        private const string NAME = "name";
        private const string MTM = "mtm";
        private const string OS = "os";
        private const string OSLANG = "oslang";
        private const string EQUALS = "=";
        private const string AND = "and";

        /// <summary>
        /// The four queries differ only in the Status they require, Active or Test, and in whether
        /// oslang is also compared; String.Format fills {0} to {2} with mtm, os and oslang.
        /// </summary>
        private const string queryCandidatePackages = "/Database/Package[./Status='Active' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}') and telrevex:equals(@os, '{1}')]]";
        private const string queryCandidatePackages_backwardCompatible = "/Database/Package[./Status='Active' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}') and telrevex:equals(@os, '{1}') and telrevex:equals(@oslang, '{2}')]]";
        private const string queryTestPackages = "/Database/Package[./Status='Test' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}') and telrevex:equals(@os, '{1}')]]";
        private const string queryTestPackages_backwardCompatible = "/Database/Package[./Status='Test' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}') and telrevex:equals(@os, '{1}') and telrevex:equals(@oslang, '{2}')]]";
        
        /// <summary>
        /// This event inform the current package read from the whole packages.
        /// </summary>
        /// <param name="total">total packages.</param>
        /// <param name="current">This is the current package read.</param>
        public static event DatabaseEvent DataEvent;

        /// <summary>
        /// Returns an empty array when nothing matches; a missing or unreadable file throws from
        /// the XPathDocument constructor before any query runs.
        /// </summary>
        internal static Descriptor[] getDescriptors(
            string xmlPath
            , string mtm
            , string os
            , string oslang
            , string agent)
        {
            XPathNavigator nav = null;
            ArrayList result = new ArrayList(10);
            string query;
            bool hostedByEvritraCloud = false;


            //create XPathNavigator
            XPathDocument doc = new XPathDocument(new System.IO.StreamReader(xmlPath, true));

            nav = doc.CreateNavigator();
            // Defaults to the older query form that also matches oslang; only a root version of
            // 301 or more switches to the mtm-and-os form. For example, version 300 keeps oslang
            // and 301 drops it. A missing or non-numeric version throws inside the try and leaves
            // the default.
            bool backward_compatible = true;
            try
            {
                XPathNodeIterator iter_root = nav.Select("/Database");
                if (iter_root.MoveNext())
                {
                    if (iter_root.Current.HasAttributes)
                    {
                        if (Int32.Parse(iter_root.Current.GetAttribute("version", "")) >= 301)
                        {
                            backward_compatible = false;
                        }
                        
                        // Read only after the version parse succeeds, so a root without a valid
                        // version attribute is treated as not cloud-hosted.
                        string cloud = iter_root.Current.GetAttribute("cloud", "");
                        if(cloud != null &&  StringUtilities.Compare("True", cloud, true))
                        {
                            hostedByEvritraCloud = true;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            //add a resolver
            DatabaseCustomContext context = new DatabaseCustomContext((System.Xml.NameTable)nav.NameTable);
            // Binds the telrevex prefix used in the queries to the namespace the custom equals
            // function answers to; without it, ResolveFunction finds no function.
            context.AddNamespace("telrevex", "http://telrevex.local/");

            // The content mode Test selects packages with Status Test; any other mode selects
            // Active ones.
            if (StringUtilities.Compare("Test", EnvironmentUtilities.ContentMode, true))
            { // test release
                if (backward_compatible)
                {
                    query = String.Format(queryTestPackages_backwardCompatible, mtm, os, oslang);
                }
                else
                {
                    query = String.Format(queryTestPackages, mtm, os);
                }
            }
            else
            { // Active release
                if (backward_compatible)
                {
                    query = String.Format(queryCandidatePackages_backwardCompatible, mtm, os, oslang);
                }
                else
                {
                    query = String.Format(queryCandidatePackages, mtm, os);
                }
            }

            XPathExpression expr = nav.Compile(query);
            // Attaching the context is what lets the compiled expression resolve telrevex:equals.
            expr.SetContext(context);

            XPathNodeIterator iterator = nav.Select(expr);

            while (iterator.MoveNext())
            {
                // Fires before each package is parsed, with the total match count and the 1-based
                // position; for example, three matches give (3,1), (3,2), (3,3).
                OnDataEvent(iterator.Count, iterator.CurrentPosition);
                // A clone is passed because GetDescriptor moves its navigator into the package's
                // children, which would otherwise disturb this loop's position.
                Descriptor desc = GetDescriptor(iterator.Clone(), mtm, os, hostedByEvritraCloud);
                if (desc != null)
                {
                    result.Add(desc);
                }
            }

            return result.ToArray(typeof(Descriptor)) as Descriptor[];
        }

        /// <summary>
        /// Returns null for a package with no child elements, or with no System entry matching both
        /// mtm and os case-insensitively; oslang plays no part in this second check.
        /// </summary>
        private static Descriptor GetDescriptor(XPathNodeIterator iterator, String mtm, string os, bool hostedByEvritraCloud)
        {
            bool addDescriptor = false;
            Descriptor desc = new Descriptor();

            if (iterator.Current.HasAttributes)
            {
                desc.FileDescription = iterator.Current.GetAttribute(DESCRIPTION, "");
            }

            if (!iterator.Current.MoveToFirstChild())
            {
                return null;
            }

            do
            {
                //get the first child
                switch (iterator.Current.LocalName)
                {
                    case VERSION:
                        desc.Version = iterator.Current.Value;
                        break;
                    case RELEASE_DATE:
                        desc.ReleaseDate = iterator.Current.Value;
                        break;
                    case SIZE:
                        // An empty Size gives 0; otherwise the value is parsed as long and cast to
                        // int, so sizes above int.MaxValue wrap.
                        desc.Size = (iterator.Current.Value != "") ? (int)long.Parse(iterator.Current.Value) : 0;
                        break;
                    case URL:
                        // The remote URL is kept only for cloud-hosted databases; otherwise
                        // ServerUrl stays unset and only the LocalPath value reaches Url.
                        if (hostedByEvritraCloud)
                        {
                            desc.ServerUrl = iterator.Current.Value;
                        }
                        break;
                    case LOCAL_PATH:
                        desc.Url = iterator.Current.Value;
                        break;
                    // TransferMode and Mode both fill Mode, so whichever element comes later in
                    // the package wins.
                    case TRANSFER_MODE:
                        desc.Mode = iterator.Current.Value;
                        break;

                    case SAVE_MODE:
                        desc.Mode = iterator.Current.Value;
                        break;

                    case FILE_NAME:
                        desc.FileName = iterator.Current.Value;
                        break;

                    case DISPLAY_LICENSE:
                        desc.DisplayLicense = iterator.Current.Value;
                        break;

                    case SYSTEM_COMPATIBILITY:
                        XPathNodeIterator iter_systems = iterator.Current.CreateNavigator().SelectChildren(SYSTEM, "");
                        while (iter_systems.MoveNext())
                        {
                            XPathNavigator nav_system = iter_systems.Current;
                            if (0 == string.Compare(nav_system.GetAttribute(MTM, ""), mtm, true)
                                && 0 == string.Compare(nav_system.GetAttribute(OS, ""), os, true))
                            {
                                addDescriptor = true;
                                break;
                            }
                        }
                        break;

                    default:
                        break;
                }

            } while (iterator.Current.MoveToNext());

            if (!addDescriptor)
            {
                return null;
            }

            return desc;
        }

        /// <summary>
        /// Raises DataEvent only when a handler is attached.
        /// </summary>
        private static void OnDataEvent(int total, int current)
        {
            if (DataEvent != null)
            {
                DataEvent(total, current);
            }
        }

    }
}
