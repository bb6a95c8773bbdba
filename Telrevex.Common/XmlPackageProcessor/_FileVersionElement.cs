/*
 * Method rule for the _FileVersion element that checks one File against either a Level or a
 * Version. The setters keep Level and Version exclusive, so after any non-null assignment at most
 * one of them holds a value.
 */
using System;

namespace Telrevex.XmlPackageProcessor
{
    [Serializable]
    public class _FileVersionElement : IRule, IElement
    {
        private string file;
        private string level;
        private string version;
        private string[] comment;

        public string File
        {
            get
            {
                return this.file;
            }
            set
            {
                this.file = value;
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
                this.level = value;
                // Only a non-null level clears Version. Assigning null leaves Version as it was,
                // so both can end up null, but these setters never leave both non-null.
                if (value != null)
                {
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
            _FileVersionElement element = obj as _FileVersionElement;
            bool flag = false;
            if (element != null)
            {
                // Because the setters keep the pair exclusive, an element checked by Level never
                // equals one checked by Version, since the null field on one side meets a value on
                // the other.
                flag = (object.Equals(this.File, element.File) && object.Equals(this.Level, element.Level)) && object.Equals(this.Version, element.Version);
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
                return "_FileVersion";
            }
        }
    }
}
