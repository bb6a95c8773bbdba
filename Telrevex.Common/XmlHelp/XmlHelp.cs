/*
 * Edits XML files on disk one operation at a time. Each public method loads the file into a fresh
 * XmlDocument and finds a node, either with an XPath or with the recursive name search in
 * GetXmlElement. It then changes that node and saves the whole file back. The working document and
 * current element are shared static fields, so each call replaces the previous one's state. Only
 * the attribute-taking UpdateNode and GetXmlElement take locks, each its own. Failures are
 * rethrown as a plain Exception prefixed with the method name, except in the four-argument
 * UpdateNode, which returns false.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace Telrevex.XmlHelp
{
    public class XmlHelp
    {
        private static XmlDocument xmldoc;
        private static XmlNode xmlnode;
        private static XmlElement xmlelem;
        private static object UpdateNodeLock = new object();  
        private static object GetXmlElementLock = new object();

        private static string strXmlFileForEService = "";
        private static string strProgressFileForEService = "";
        public static string StrProgressFileForEService
        {
            get { return XmlHelp.strProgressFileForEService; }
            set { XmlHelp.strProgressFileForEService = value; } 
        }

        public static string StrXmlFileForEService
        {
            get { return XmlHelp.strXmlFileForEService; }
            set { XmlHelp.strXmlFileForEService = value; } 
        }

	    private static string strPackageToInstallForEService = "";
        public static string StrPackageToInstallForEService
        {
            get { return XmlHelp.strPackageToInstallForEService; }
            set { XmlHelp.strPackageToInstallForEService = value; } 
        }
        
        public static bool CreateXmlFolder(string FileName)
        {
            try
            {
                return true;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("CreateXmlFolder catch an error:" + ex.Message);
            }
        }

        //创建标准的Xml文档
        public static bool CreateXmlDocument(string FileName, string RootName, string Encode ,Dictionary<string,string> htAtt)
        {
            try
            {
                // Any existing file is deleted first, so its prior content is gone even if a later
                // step throws.
                if (File.Exists(FileName))
                {
                    System.IO.File.Delete(FileName);
                }
                // The declaration is appended before the root element because XmlDocument requires
                // the declaration to be the first node.
                xmldoc = new XmlDocument();
                xmldoc.PreserveWhitespace = false;
                //加入XML的声明段落
                XmlNode xmlnode = xmldoc.CreateXmlDeclaration("1.0", Encode, null);
                xmldoc.AppendChild(xmlnode);
                //加入一个根元素
                xmlelem = xmldoc.CreateElement("", RootName, "");
                if (htAtt != null)
                {
                    SetAttributes(xmlelem, htAtt);
                }
                xmldoc.AppendChild(xmlelem);
                xmldoc.Save(FileName);
                return true;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("CreateXmlDocument catch an error:" + ex.Message);
            }
        }

        //写入指定元素的指定子结点
        public static bool InsertNode(string XmlFile, string fatherNode, string NewNodeName, bool NewNodeHasAttributes, Dictionary<string, string> NewNodeAttributes,
           string NewNodeText, Dictionary<string, string> NewNodeChildNode,Dictionary<string,Dictionary<string,string>> NewNodeChildNodeAtt)
        {
            try
            {
                // fatherNode is first tried as an XPath. If that finds nothing, it is treated as
                // an element name and matched only against the root element's direct children. If
                // neither finds a parent, root stays null, and the AppendChild below throws, which
                // surfaces as an InsertNode error.
                xmldoc = new XmlDocument();
                xmldoc.Load(XmlFile);     
                XmlNode root = xmldoc.SelectSingleNode(fatherNode);
                if(root == null)
                { 
		            xmlelem = GetXmlElement(xmldoc.DocumentElement.ChildNodes,fatherNode,null,null,null);
                    root = xmlelem;
                }
                //创建一个结点及其相应的属性和内容
                xmlelem = xmldoc.CreateElement(NewNodeName);
                // The non-short-circuit & still gives the same result as &&: attributes are
                // written only when the flag is true and the dictionary is non-null.
                if (NewNodeAttributes != null & NewNodeHasAttributes)
                {
                    SetAttributes(xmlelem, NewNodeAttributes);
                }
                // Text is set before SetNodes runs, so the child elements come after the text node
                // when both are supplied.
                if (NewNodeText != null)
                {
                    xmlelem.InnerText = NewNodeText;
                }
                if (NewNodeChildNode != null)
                {
                    SetNodes(xmldoc, xmlelem, NewNodeChildNode,NewNodeChildNodeAtt);
                }
                //添加到父元素中
                root.AppendChild(xmlelem);
                //保存
                xmldoc.Save(XmlFile);
                return true;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("InsertNode catch an error:" + ex.Message);
            }
        }
        //设置子结点及其属性内容
        private static void SetNodes(XmlDocument XmlDoc, XmlElement NewNodeName, Dictionary<string,string> SubNodes,Dictionary<string,Dictionary<string,string>> SubNodesAtt)
        {
            try
            {
                // Each key becomes one child element, added in dictionary enumeration order. Its
                // attributes come from the SubNodesAtt entry with the same key, when that entry is
                // present and non-null.
                if (SubNodes == null)
                    return;

                foreach (KeyValuePair<string, string> temp in SubNodes)
                {
                    XmlElement xe = XmlDoc.CreateElement(temp.Key.ToString());
                    if (SubNodesAtt != null)
                    {
                        string strTemp = temp.Key.ToString();
                        if (SubNodesAtt.ContainsKey(strTemp) && SubNodesAtt[strTemp] != null)
                        {
                            SetAttributes(xe, SubNodesAtt[strTemp]);
                        }
                    }

                    // A non-empty value becomes the element text, an empty string is assigned as
                    // is, and a null value leaves the element with no text.
                    if (temp.Value != null && temp.Value != "")
                    {
                        xe.InnerText = temp.Value.ToString();
                    }
                    else if(temp.Value == "")
                    {
                        xe.InnerText = "";
                    }
                    NewNodeName.AppendChild(xe);
                }
                
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("SetNodes catch an error:" + ex.Message);
            }
        }

        //插入结点属性
        public static void InsertAttributes(string XmlFile, string fatherNode, string childName, string childAttkey, string childAttvalue, Dictionary<string,string> NewAttributes)
        {
            try
            {
                xmldoc = new XmlDocument();
                xmldoc.PreserveWhitespace = false;
                xmldoc.Load(XmlFile);             
                // If fatherNode matches nothing as an XPath, GetXmlElement searches by name and
                // optional attribute value. Otherwise the first direct child named childName is
                // used, and childAttkey and childAttvalue are ignored.
                XmlNode root = xmldoc.SelectSingleNode(fatherNode);
                if (root == null)
                {
                    xmlelem = GetXmlElement(xmldoc.DocumentElement.ChildNodes, fatherNode, childName, childAttkey, childAttvalue);
                }
                else
                {
                    xmlelem = null;
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name == childName)
                        {
                            xmlelem = (XmlElement)node;
                            break;
                        }
                    }
                }

                // Pairs with a null key or value are skipped. Appending a name that already exists
                // replaces that attribute. If no target was found, xmlelem is null and the first
                // append throws. A null NewAttributes throws as well.
                foreach (KeyValuePair<string, string> attribute in NewAttributes)
                {
                    if (attribute.Key != null && attribute.Value != null)
                    {
                        XmlAttribute xe = xmldoc.CreateAttribute(attribute.Key.ToString());
                        xe.InnerText = attribute.Value.ToString();
                        xmlelem.Attributes.Append(xe);
                    }
                }
                xmldoc.Save(XmlFile);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("InsertAttributes catch an error:" + ex.Message);
            }
        }

        //设置属性内容
        private static void SetAttributes(XmlElement xe,Dictionary<string,string> htAttribute)
        {
            try
            {
                // Null values are skipped rather than written as empty attributes, and
                // SetAttribute overwrites an existing attribute of the same name. A null
                // dictionary throws and is reported as a SetAttributes error.
                foreach (KeyValuePair<string, string> attribute in htAttribute)
                {
                    if (attribute.Value != null)
                    {                     
                        xe.SetAttribute(attribute.Key.ToString(), attribute.Value.ToString());
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("SetAttributes catch an error:" + ex.Message);
            }
        }

        //更新Xml结点
        public static bool UpdateNode(string FileName, string fatherNode, string childName, string childAttkey, string childAttvalue, Dictionary<string,string> NewAttvalue, string NewInnerText)
        {
            try
            {
                // The lock serialises the whole load-modify-save among callers of this overload
                // within the process only.
                lock (UpdateNodeLock)
                {
                    xmldoc = new XmlDocument();
                    xmldoc.PreserveWhitespace = false;
                    xmldoc.Load(FileName);
                    XmlNode root = xmldoc.SelectSingleNode(fatherNode);
                    if (root == null)
                    {
                        xmlelem = GetXmlElement(xmldoc.DocumentElement.ChildNodes, fatherNode, childName, childAttkey, childAttvalue);
                    }
                    else
                    {
                        xmlelem = null;
                        foreach (XmlNode node in root.ChildNodes)
                        {
                            if (node.Name == childName)
                            {
                                xmlelem = (XmlElement)node;
                                break;
                            }
                        }
                    }

                    // Only attributes that already exist can be updated: indexing a missing name
                    // yields null, and the assignment throws. NewAttvalue must be non-null.
                    foreach (KeyValuePair<string, string> attribute in NewAttvalue)
                    {
                        if (attribute.Key != null && attribute.Value != null)
                        {
                            xmlelem.Attributes[attribute.Key.ToString()].Value = attribute.Value.ToString();
                        }
                    }
                    // A null NewInnerText leaves the content as it is; any other string, including
                    // an empty one, replaces all children of the element.
                    if (NewInnerText != null)
                    {
                        xmlelem.InnerText = NewInnerText;
                    }
                    xmldoc.Save(FileName);
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("UpdateNode catch an error:" + ex.Message);
            }
        }

        /// <summary>
        /// Sets the text of every direct child of fatherNode named childName and then saves; the
        /// file is saved even if no child matched. It returns false for a null fatherNode and on
        /// any exception, such as a missing file or an XPath that matches nothing. Every child is
        /// cast to XmlElement, so a text or comment child under fatherNode throws and also yields
        /// false.
        /// </summary>
        public static bool UpdateNode(string FileName, string fatherNode, string childName, string childValue)
        {
            try
            {
                xmldoc = new XmlDocument();
                xmldoc.PreserveWhitespace = false;
                xmldoc.Load(FileName);
                if (fatherNode != null)
                {
                    XmlNodeList nodeList = xmldoc.SelectSingleNode(fatherNode).ChildNodes;
                    if (nodeList != null)
                    {
                        foreach (XmlNode n in nodeList)//遍历
                        {
                            xmlelem = (XmlElement)n;
                            if (xmlelem.Name == childName)
                            {
                                xmlelem.InnerText = childValue;
                            }
                        }
                        xmldoc.Save(FileName);
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;

            }
            catch (System.Exception ex)
            {
                return false;
            }
        }

        //查找Xml含有childAttvalue的node结点
        public static XmlElement GetXmlElement(XmlNodeList childList, string fatherNode, string childName, string childAttkey, string childAttvalue)
        {
            try
            {
                // Depth-first search with two modes. With fatherNode set, only the given list is
                // scanned for an element with that name: the first match is returned when
                // childName is null, otherwise that match's subtree is searched in the second
                // mode. With fatherNode null, descendants are visited in document order looking
                // for childName, and also for childAttkey equal to childAttvalue when both are
                // given.
                lock (GetXmlElementLock)
                {
                    // xmlelem is the shared static field, and recursive calls reset and reassign
                    // it. The lock is re-entrant for the same thread, so the recursion does not
                    // deadlock.
                    xmlelem = null;
                    if (childList != null)
                    {
                        foreach (XmlNode node in childList)
                        {
                            if (fatherNode != null) //查找fatherNode结点
                            {
                                if (node.Name == fatherNode)
                                {
                                    if (childName == null)
                                        return (XmlElement)node;
                                    xmlelem = GetXmlElement(node.ChildNodes, null, childName, childAttkey, childAttvalue);
                                }
                            }
                            else  //查找childName结点
                            {
                                if (node.Name == childName)
                                {
                                    if (childAttkey != null && childAttvalue != null)
                                    {
                                        xmlelem = (XmlElement)node;
                                        // A childName element that lacks childAttkey makes the
                                        // indexer return null, so this line throws, reported as a
                                        // GetXmlElement error. When the value differs, the search
                                        // continues inside that element for a nested element with
                                        // the same name.
                                        if (xmlelem.Attributes[childAttkey].Value == childAttvalue)
                                        {
                                            return xmlelem;
                                        }
                                        else //继续查找childName里面的childName
                                        {
                                            if (node.ChildNodes.Count > 0)
                                                xmlelem = GetXmlElement(node.ChildNodes, null, childName, childAttkey, childAttvalue);
                                            else
                                                xmlelem = null;
                                        }
                                    }
                                    else //只查找childName结点
                                    {
                                        return (XmlElement)node;
                                    }
                                }
                                else //继续查找childName
                                {
                                    // A node with a different name is descended into. Its result
                                    // ends the loop only if that result is named childName, which
                                    // the check below tests.
                                    if (node.ChildNodes.Count > 0)
                                        xmlelem = GetXmlElement(node.ChildNodes, null, childName, childAttkey, childAttvalue);
                                }
                            }
                            // The loop stops at the first result named childName. Otherwise it
                            // moves to the next sibling, and whatever xmlelem holds afterwards is
                            // returned, possibly null.
                            if (xmlelem != null && xmlelem.Name == childName)
                            {
                                return xmlelem;
                            }
                        }
                    }
                    return xmlelem;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("GetXmlElement catch an error:" + ex.Message);
            }
        }

    }
}
