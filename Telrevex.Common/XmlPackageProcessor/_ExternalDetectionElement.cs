/*
 * Method rule for the _ExternalDetection element that holds a Value string and an RC string;
 * together these two decide equality.
 */
using System;

namespace Telrevex.XmlPackageProcessor
{
    [Serializable]
    public class _ExternalDetectionElement : IRule, IElement
    {
        private string val;
        private string[] comment;
        /// <summary>
        /// Starts as an empty string rather than null, so RC reads non-null until null is assigned.
        /// </summary>
        private string rc = "";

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

        public string Value
        {
            get
            {
                return this.val;
            }
            set
            {
                this.val = value;
            }
        }

        public string RC
        {
            get
            {
                return this.rc;
            }
            set
            {
                this.rc = value;
            }
        }

        public override bool Equals(object obj)
        {
            _ExternalDetectionElement element = obj as _ExternalDetectionElement;
            bool flag = false;
            if (element != null)
            {
                // Value uses object.Equals and RC uses string ==. Both treat two nulls as equal
                // and compare content ordinally, so values that differ only in letter case make
                // the elements unequal.
                flag = object.Equals(this.Value, element.Value) && (this.RC == element.RC);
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
                return "_ExternalDetection";
            }
        }
    }
}
