/*
 * Method rule for the _RegistryKey element that holds an array of key strings. Equality is decided
 * by Misc.CompareArrays on Key alone.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;
    using Telrevex.XmlPackageProcessor.Util;

    [Serializable]
    public class _RegistryKeyElement : IRule, IElement
    {
        private string[] key;
        private string[] comment;

        public string[] Key
        {
            get
            {
                return this.key;
            }
            set
            {
                this.key = value;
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
            _RegistryKeyElement element = obj as _RegistryKeyElement;
            bool flag = false;
            if (element != null)
            {
                // Comment is ignored, so two rules with the same keys and different comments
                // compare equal.
                flag = Misc.CompareArrays(this.Key, element.Key, false);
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
                return "_RegistryKey";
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
