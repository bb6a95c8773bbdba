/*
 * Method rule for the _Coreq element that names another item by Name together with a Level string
 * and a Version string. Unlike the file, driver and HDD version rules, its setters do not clear
 * Level when Version is set or the reverse, so both may hold values at once.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;
    using Telrevex.XmlPackageProcessor.Util;

    [Serializable]
    public class _CoreqElement : IRule, IElement
    {
        private string level;
        private string version;
        private string name;
        private string[] comment;

        public string Level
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

        public string Version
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

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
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
            _CoreqElement element = obj as _CoreqElement;
            bool flag = false;
            if (element != null)
            {
                // All three strings must match through object.Equals, where two nulls count as
                // equal and case differences do not. The checks run in the order Level, Version,
                // Name and stop at the first mismatch, and Comment is left out.
                flag = ((object.Equals(this.Level, element.Level) && object.Equals(this.Version, element.Version)) && object.Equals(this.Name, element.Name));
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

        public RuleType RuleType
        {
            get
            {
                return RuleType.Method;
            }
        }

        public string ElementName
        {
            get
            {
                return "_Coreq";
            }
        }
    }
}
