/*
 * Method rule for the _Bios element that holds an array of Level strings. Equality is decided
 * solely by Misc.CompareArrays on those levels.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;
    using Telrevex.XmlPackageProcessor.Util;

    [Serializable]
    public class _BiosElement : IRule, IElement
    {
        private string[] level;
        private string[] comment;

        public string ElementName
        {
            get
            {
                return "_Bios";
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
            _BiosElement element = obj as _BiosElement;
            bool flag = false;
            if (element != null)
            {
                // Comment is not compared, so two BIOS rules with the same levels but different
                // comments are equal.
                flag = Misc.CompareArrays(this.Level, element.Level, false);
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
    }
}
