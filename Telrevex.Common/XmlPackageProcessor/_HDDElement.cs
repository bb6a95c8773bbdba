/*
 * Method rule for the _HDD element that checks a drive Model against either a Level or a Version.
 * It keeps Level and Version exclusive in the same way as the file and driver rules.
 */
using System;

namespace Telrevex.XmlPackageProcessor
{
    [Serializable]
    public class _HDDElement : IRule, IElement
    {
        private string model;
        private string level;
        private string version;
        private string[] comment;

        public string Model
        {
            get
            {
                return this.model;
            }
            set
            {
                this.model = value;
            }
        }

        public string Level
        {
            get
            {
                return this.level;
            }
            set
            {
                // Example: setting Version to 1.0 and then Level to A leaves Version null; setting
                // Level to null afterwards leaves both null.
                this.level = value;
                if (value != null)
                {
                    // If set to Level then set Version to null
                    this.version = null;
                }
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
                if (value != null)
                {
                    // If set to Version then set Level to null
                    this.level = null;
                }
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
            _HDDElement element = obj as _HDDElement;
            bool flag = false;
            if (element != null)
            {
                // Model, Level and Version are compared with object.Equals in that order, stopping
                // at the first mismatch; Comment is not compared.
                flag = (object.Equals(this.Model, element.Model) && object.Equals(this.Level, element.Level)) && object.Equals(this.Version, element.Version);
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
                return "_HDD";
            }
        }
    }
}
