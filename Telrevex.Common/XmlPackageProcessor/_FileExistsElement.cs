/*
 * Method rule for the _FileExists element that names one file. Besides Comment it carries an
 * OrComment array, and neither comment array affects equality.
 */
using System;

namespace Telrevex.XmlPackageProcessor
{
    [Serializable]
    public class _FileExistsElement : IRule, IElement
    {
        private string file;
        private string[] comment;
        private string[] orComment;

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

        public string[] OrComment
        {
            get
            {
                return this.orComment;
            }
            set
            {
                this.orComment = value;
            }
        }

        public override bool Equals(object obj)
        {
            _FileExistsElement element = obj as _FileExistsElement;
            bool flag = false;
            if (element != null)
            {
                // Only the file path decides equality, through object.Equals. Two elements with a
                // null File are equal, and paths that differ only in letter case are not.
                flag = object.Equals(this.File, element.File);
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
                return "_FileExists";
            }
        }
    }
}
