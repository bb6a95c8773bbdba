/*
 * Models a small XML element tree whose nodes keep their attributes and children in arrays that
 * grow by one slot per addition. Lookups scan these arrays linearly, match children by exact,
 * case-sensitive Name, and search only direct children.
 */
using System;

namespace Evritra.TELREVEX.IA.IA
{
    public class IAXmlNode
    {
        public string Name;
        public string Value;
        public IAAttribute[] Attribute;
        public IAXmlNode[] XmlNode;

        public IAXmlNode()
        {
            Name = "";
            Value = "";
            Attribute = new IAAttribute[0];
            XmlNode = new IAXmlNode[0];
        }

        public void AddAttribute(IAAttribute att)
        {
            // Each add copies the whole array into a new one a slot longer; the third add, for
            // example, copies two entries.
            int oldLength = Attribute.Length;
            IAAttribute[] grown = new IAAttribute[oldLength + 1];
            Array.Copy(Attribute, 0, grown, 0, oldLength);
            grown[oldLength] = att;

            Attribute = grown;
        }

        public IAAttribute GetAttribute(int index)
        {
            // Returns the first attribute whose index field equals the argument, not the attribute
            // at that array position, and returns null if none matches.
            for (int i = 0; i < Attribute.Length; i++) 
            {
                if (Attribute[i].index == index)
                {
                    return Attribute[i];
                }
            }

            return null;
        }

        public IAXmlNode[] ChildNodes()
        {
            return XmlNode;
        }

        public void AddChileNode(IAXmlNode node)
        {
            int oldLength = XmlNode.Length;
            IAXmlNode[] grown = new IAXmlNode[oldLength + 1];
            Array.Copy(XmlNode, 0, grown, 0, oldLength);
            grown[oldLength] = node;
            XmlNode = grown;
        }

        public IAXmlNode[] SelectNodes(string name)
        {
            // Counts the matches first so the result array can be sized exactly; when nothing
            // matches it returns an empty array rather than null.
            int count = 0;
            int index = 0;

            for (int i = 0; i < XmlNode.Length; i++ )
            {
                if (XmlNode[i].Name == name)
                {
                    count++;
                }
            }

            IAXmlNode[] newNode = new IAXmlNode[count];
            for (int i = 0; i < XmlNode.Length; i++)
            {
                if (XmlNode[i].Name == name)
                {
                   newNode[index] = XmlNode[i];
                   index ++;
                }
            }

            return newNode;
        }

        /// <summary>
        /// Returns only the first matching child in insertion order, or null.
        /// </summary>
        public IAXmlNode SelectSingleNode(string name)
        {
            for (int i = 0; i < XmlNode.Length; i++)
            {
                if (XmlNode[i].Name == name)
                {
                    return XmlNode[i];
                }
            }

            return null;
        }

    }
}
