/*
 * Method rule for the _AddRemovePrograms element that holds an array of Id strings. Equality
 * depends only on those ids, compared through Misc.CompareArrays, and Comment is ignored.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;
    using Telrevex.XmlPackageProcessor.Util;

    [Serializable]
    public class _AddRemoveProgramsElement : IRule, IElement
    {
        private string[] id;
        private string[] comment;

        public string[] Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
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
            _AddRemoveProgramsElement element = obj as _AddRemoveProgramsElement;
            bool flag = false;
            if (element != null)
            {
                flag = Misc.CompareArrays(this.Id, element.Id, false);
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

        /// <summary>
        /// Reports Method rather than LogicalEnclosure; this element holds no child rules.
        /// </summary>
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
                return "_AddRemovePrograms";
            }
        }
    }
}
