/*
 * Method rule for the _BiosDate element that holds an array of dates and compares them element by
 * element.
 */
using System;

namespace Telrevex.XmlPackageProcessor
{
    [Serializable]
    public class _BiosDateElement : IRule, IElement
    {
        private DateTime[] date;
        private string[] comment;

        public DateTime[] Date
        {
            get
            {
                return this.date;
            }
            set
            {
                this.date = value;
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
            _BiosDateElement element = obj as _BiosDateElement;
            bool flag = false;
            if (element != null)
            {
                // Both arrays must be non-null and of equal length before any date is compared. As
                // a result, two instances whose Date is null are never equal, even an instance
                // compared with itself.
                flag = (this.Date != null) && (element.Date != null) && (this.Date.Length == element.Date.Length);
                if (flag)
                {
                    for (int i = 0; (i < this.Date.Length) && flag; i++)
                    {
                        // DateTime equality compares ticks, so two dates that differ only in time
                        // of day, such as midnight and noon on the same day, do not match. The
                        // loop stops at the first mismatch.
                        flag = this.Date[i] == element.Date[i];
                    }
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
                return "_BiosDate";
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
