/*
 * Represents a Not logical enclosure that keeps at most one child rule. The Rules getter trims any
 * extra entries, and the setter takes only the first incoming rule.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;

    [Serializable]
    public class NotElement : IRule, ILogicalEnclosure, IElement
    {
        private RuleList rules = new RuleList();
        private string[] comment;

        public override bool Equals(object obj)
        {
            NotElement element = obj as NotElement;
            bool flag = false;
            if (element != null)
            {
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

        public string ElementName
        {
            get
            {
                return "Not";
            }
        }

        public RuleType RuleType
        {
            get
            {
                return RuleType.LogicalEnclosure;
            }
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

        public RuleList Rules
        {
            get
            {
                // Each read removes every rule after index 0 from the stored list itself, not from
                // a copy, so a list of three rules becomes a list of one.
                if ((this.rules != null) && (this.rules.Count > 1))
                {
                    while (this.rules.Count > 1)
                    {
                        this.rules.RemoveAt(1);
                    }
                }
                return this.rules;
            }
            set
            {
                // A null value is ignored and the current list is kept.
                if (value != null)
                {
                    // When value has entries, only value[0] is written into slot 0 of the existing
                    // list and the rest of value is discarded; an empty value replaces the stored
                    // list outright.
                    if (value.Count > 0)
                    {
                        this.rules[0] = value[0];
                    }
                    else
                    {
                        this.rules = value;
                    }
                }
            }
        }
    }
}
