using System;
using System.Collections;
using System.Text;

namespace Tvsu.Gur
{
    /// <summary>
    /// ParametersTree Node
    /// </summary>
    public class Node
    {
        private string id;
        private string type;
        private string nodeValue;
        private string nodePath;
        private bool status = true;
        private string eval = "NE";
        private SortedList sons;
        private String attribute;

        public Node(string ID, string type)
        {
            this.id = ID;
            this.Type = type;
            sons = new SortedList();
        }

        /// <summary>
        /// Attribute XML
        /// </summary>
        public String Attribute
        {
            get { return this.attribute; }
            set { this.attribute = value; }
        }

        /// <summary>
        /// Status Node
        /// </summary>
        public bool Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Eval Node
        /// </summary>
        public string Eval
        {
            get { return eval; }
            set { eval = value; }
        }

        /// <summary>
        /// Id Node
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Type Node
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Node Value
        /// </summary>
        public string NodeValue
        {
            get { return nodeValue; }
            set { nodeValue = value; }
        }

        /// <summary>
        /// Node Path Name 
        /// </summary>
        public string NodePath
        {
            get { return nodePath; }
            set { nodePath = value; }
        }


        /// <summary>
        /// Add Son Node
        /// </summary>
        /// <param name="n">Son Node</param>
        public void AddSon(Node n)
        {
            int i = sons.Count;
            sons.Add(i.ToString(), n);
        }


        /// <summary>
        /// Count Sons of this Node
        /// </summary>
        /// <returns>Sons Count</returns>
        public int CountSons()
        {
            return sons.Count;
        }


        /// <summary>
        /// Get Nodes Sons Nodes List
        /// </summary>
        /// <returns>Sons Nodes List</returns>
        public Node[] GetSons()
        {
            Node[] nodes = new Node[CountSons()];
            for (int i = 0; i < CountSons(); i++)
            {
                nodes[i] = (Node)sons.GetByIndex(i);
            }
            return nodes;
        }

        /// <summary>
        /// Print Node Info
        /// </summary>
        public void Show()
        {
            System.Console.WriteLine(Id + "->" + Type + ", " + Status + ", " + NodeValue + ", " + NodePath);
        }



        /// <summary>
        /// Print Node Info
        /// </summary>
        /// <param name="inf">Verbose Level</param>
        public void ShowSons(int i, int inf)
        {
            string margin = "";
            for (int x = i; x > 0; x--)
            {
                margin += "   ";
            }
            i += 1;
            switch (inf)
            {
                case 0:
                case 1: // Only id and status
                    System.Console.WriteLine(margin + "-{0} ({1})", Id, Status);
                    break;
                case 2: // Only id, status and value
                    System.Console.WriteLine(margin + "-{0} ({1}), {2}", Id, Status, NodeValue);
                    break;
                case 3: // Only id, status,value and path
                    System.Console.WriteLine(margin + "-{0} ({1}), {2}, {3}", Id, Status, NodeValue, NodePath);
                    break;
            }
            int sonsCountILocal = sons.Count;
            for (int j = 0; j < sonsCountILocal; j++)
            {
                Node n = (Node)sons.GetByIndex(j);
                n.ShowSons(i, inf);
            }
        }


        /// <summary>
        /// Node Info as text
        /// </summary>
        /// <param name="inf">Verbose Level</param>
        public string SonsString(int i, int inf)
        {
            string margin = "";
            StringBuilder builder = new StringBuilder();
            for (int x = i; x > 0; x--)
            {
                margin += "   ";
            }
            i += 1;
            switch (inf)
            {
                case 0:
                case 1: // Only id and eval
                    builder.Append(margin + "-" + Id + "(" + Eval + ")" + System.Environment.NewLine);
                    break;
                case 2: // Only id, eval and value
                    builder.Append(margin + "-" + Id + "(" + Eval + "), " + NodeValue + System.Environment.NewLine);
                    break;
                case 3: // Only id, eval, value and path
                    builder.Append(margin + "-" + Id + "(" + Eval + "), " + NodeValue + ", " + NodePath + System.Environment.NewLine);
                    break;
            }
            int sonsCountILocal = sons.Count;
            for (int j = 0; j < sonsCountILocal; j++)
            {
                Node n = (Node)sons.GetByIndex(j);
                builder.Append(n.SonsString(i, inf));
            }
            return builder.ToString();
        }
    }
}
