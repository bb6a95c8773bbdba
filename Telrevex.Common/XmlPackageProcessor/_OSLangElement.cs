/*
 * Method rule for the _OSLang element that holds an array of Language values compared position by
 * position.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;

    [Serializable]
    public class _OSLangElement : IRule, IElement
    {
        private Language[] langs;
        private string[] comment;

        public Language[] Langs
        {
            get
            {
                return this.langs;
            }
            set
            {
                this.langs = value;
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
            _OSLangElement element = obj as _OSLangElement;
            bool flag = false;
            // A null Langs on either side makes the result false, even when an element is compared
            // with itself. The lengths must match before the loop runs.
            if ((((element != null) && (this.Langs != null)) && (element.Langs != null)) && (this.Langs.Length == element.Langs.Length))
            {
                flag = true;
                for (int i = 0; (i < this.Langs.Length) && flag; i++)
                {
                    // Order matters, so the same languages listed in a different order do not
                    // match. The loop stops at the first unequal pair.
                    flag = this.Langs[i] == element.Langs[i];
                }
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
                return "_OSLang";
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
