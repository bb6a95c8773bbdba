/*
 * Method rule that holds an array of CPU type strings. Its ElementName is _CPUAddressWidth, which
 * is not the class name, so the XML element name cannot be inferred from the type.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;
    using Telrevex.XmlPackageProcessor.Util;

    [Serializable]
    public class _CPUElement : IRule, IElement
    {
        private string[] cpuTypes;
        private string[] comment;

        public string ElementName
        {
            get
            {
                return "_CPUAddressWidth";
            }
        }

        public string[] CPUTypes
        {
            get
            {
                return this.cpuTypes;
            }
            set
            {
                this.cpuTypes = value;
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
            _CPUElement element = obj as _CPUElement;
            bool flag = false;
            if (element != null)
            {
                // Only CPUTypes decides equality, via Misc.CompareArrays; Comment is ignored, so
                // rules that differ only in comments match.
                flag = Misc.CompareArrays(this.CPUTypes, element.CPUTypes, false);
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
