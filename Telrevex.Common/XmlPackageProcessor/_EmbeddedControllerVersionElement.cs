/*
 * Method rule for the _EmbeddedControllerVersion element that holds an array of Level strings and
 * an array of Version strings. Unlike the single-valued driver and file rules, the two arrays are
 * independent: setting one never clears the other.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;
    using Telrevex.XmlPackageProcessor.Util;

    [Serializable]
    public class _EmbeddedControllerVersionElement : IRule, IElement
    {
        private string[] level;
        private string[] version;
        private string[] comment;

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

        public string[] Level
        {
            get
            {
                return this.level;
            }
            set
            {
                this.level = value;
            }
        }

        public string[] Version
        {
            get
            {
                return this.version;
            }
            set
            {
                this.version = value;
            }
        }

        public override bool Equals(object obj)
        {
            _EmbeddedControllerVersionElement element = obj as _EmbeddedControllerVersionElement;
            bool flag = false;
            if (element != null)
            {
                // Both arrays must match through Misc.CompareArrays. Level is checked first, and a
                // mismatch there skips the Version check; Comment never takes part.
                flag = Misc.CompareArrays(this.Level, element.Level, false) && Misc.CompareArrays(this.Version, element.Version, false);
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
                return "_EmbeddedControllerVersion";
            }
        }

        public RuleType RuleType
        {
            get
            {
                return RuleType.Method;
            }
        }
    }
}
