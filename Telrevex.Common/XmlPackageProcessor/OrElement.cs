/*
 * Represents an Or logical enclosure that holds any number of child rules in a RuleList. Unlike
 * the Not element, neither accessor trims or copies the list.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;

    [Serializable]
    public class OrElement : IRule, ILogicalEnclosure, IElement
    {
        /// <summary>
        /// Starts empty, so Rules is non-null until a null is assigned.
        /// </summary>
        private RuleList rules = new RuleList();
        private string[] comment;

        public override bool Equals(object obj)
        {
            OrElement element = obj as OrElement;
            bool flag = false;
            if (element != null)
            {
                // Only the child rules take part in equality; Comment does not.
                flag = object.Equals(this.Rules, element.Rules);
            }
            return flag;
        }

        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string[] Comment
        {
            get
            {
                return this.comment;
            }
            set
            {
                this.comment = value;
            }
        }

        public string ElementName
        {
            get
            {
                return "Or";
            }
        }

        public RuleType RuleType
        {
            get
            {
                return RuleType.LogicalEnclosure;
            }
        }

        public RuleList Rules
        {
            get
            {
                return this.rules;
            }
            set
            {
                this.rules = value;
            }
        }
    }
}
