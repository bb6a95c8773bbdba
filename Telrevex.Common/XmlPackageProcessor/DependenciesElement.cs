/*
 * Wraps the single root rule of a Dependencies section, which may be any IRule, either a logical
 * enclosure or a method rule; equality compares only that rule.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;

    [Serializable]
    public class DependenciesElement : IElement
    {
        /// <summary>
        /// Null until assigned.
        /// </summary>
        private IRule rule;
        private string[] comment;

        public string ElementName
        {
            get
            {
                return "Dependencies";
            }
        }

        public IRule Rule
        {
            get
            {
                return this.rule;
            }
            set
            {
                this.rule = value;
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

        public override bool Equals(object obj)
        {
            DependenciesElement element = obj as DependenciesElement;
            bool flag = false;
            if (element != null)
            {
                // object.Equals treats two null rules as equal and otherwise defers to the rule's
                // own Equals, so Comment never affects the result.
                flag = object.Equals(this.Rule, element.Rule);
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
    }
}
