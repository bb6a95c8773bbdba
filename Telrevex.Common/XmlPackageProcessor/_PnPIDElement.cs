/*
 * Method rule for the _PnPID element that holds one PnP identifier string plus Comment and
 * OrComment arrays. Only the identifier takes part in equality.
 */
using System;

namespace Telrevex.XmlPackageProcessor
{
    [Serializable]
    public class _PnPIDElement : IRule, IElement
    {
        private string pnpId;
        private string[] comment;
        private string[] orComment;

        public string PnPId
        {
            get
            {
                return this.pnpId;
            }
            set
            {
                this.pnpId = value;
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
            _PnPIDElement element = obj as _PnPIDElement;
            bool flag = false;
            if (element != null)
            {
                // object.Equals treats two null ids as equal and compares strings ordinally, so
                // ids that differ only in letter case do not match.
                flag = object.Equals(this.PnPId, element.PnPId);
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
                return "_PnPID";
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
