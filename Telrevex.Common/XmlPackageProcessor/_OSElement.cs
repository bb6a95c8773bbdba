/*
 * Method rule for the _OS element that lists operating-system names. Equality depends only on
 * OsNames, compared through Misc.CompareArrays.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;
    using Telrevex.XmlPackageProcessor.Util;

    [Serializable]
    public class _OSElement : IRule, IElement
    {
        private string[] osNames;
        private string[] comment;

        public string[] OsNames
        {
            get
            {
                return this.osNames;
            }
            set
            {
                this.osNames = value;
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
            _OSElement element = obj as _OSElement;
            bool flag = false;
            if (element != null)
            {
                // Comment is left out of the comparison, so the same names with different comments
                // still match.
                flag = Misc.CompareArrays(this.OsNames, element.OsNames, false);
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
                return "_OS";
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
