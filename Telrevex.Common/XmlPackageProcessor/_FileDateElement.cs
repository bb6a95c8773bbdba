/*
 * Method rule for the _FileDate element that tests a file against dates using an operator string
 * and a time-zone array. The constructor seeds the operator EQ, a one-entry date array holding the
 * current time and a one-entry time-zone array of 0, so a new element starts with no null arrays.
 */
using System;

namespace Telrevex.XmlPackageProcessor
{
    [Serializable]
    public class _FileDateElement : IRule, IElement
    {
        private string file;
        private string operatorDT;
        private DateTime[] date;
        private short[] timeZone;
        private string[] comment;

        public _FileDateElement()
        {
            this.operatorDT = "EQ";
            // The seeded date is the moment of construction, so two freshly built elements whose
            // dates are left as seeded can compare unequal.
            this.date = new DateTime[] { DateTime.Now };
            this.timeZone = new short[] { 0 };
        }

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

        public string OperatorDT
        {
            get
            {
                return this.operatorDT;
            }
            set
            {
                this.operatorDT = value;
            }
        }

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

        public short[] TimeZone
        {
            get
            {
                return this.timeZone;
            }
            set
            {
                // Every entry is checked before anything is stored, and values from -12 to 13
                // inclusive are accepted. For example, {-12, 13} is stored, while {14} throws and
                // leaves the previous array in place. A null array fails in the foreach with a
                // NullReferenceException.
                foreach (short num in value)
                {
                    if ((num < -12) || (num > 13))
                    {
                        throw new ArgumentException("The time zone must be within the values -11 to +13");
                    }
                }
                this.timeZone = value;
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
            _FileDateElement element = obj as _FileDateElement;
            bool flag = false;
            if (element != null)
            {
                // File uses object.Equals and OperatorDT uses string ==; Date and TimeZone go
                // element by element through ArrayEquals. Comment is the only field left out.
                flag = (((object.Equals(this.File, element.File) && (this.OperatorDT == element.OperatorDT)) && ArrayEquals(this.Date, element.Date)) && ArrayEquals(this.TimeZone, element.TimeZone));
            }
            return flag;
        }

        /// <summary>
        /// Returns true for the same reference or two nulls, and false when only one array is null
        /// or the lengths differ. Otherwise it compares each pair with object.Equals and stops at
        /// the first mismatch.
        /// </summary>
        private static bool ArrayEquals<T>(T[] a, T[] b)
        {
            if (a == b) return true;
            if ((a == null) || (b == null) || (a.Length != b.Length)) return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (!object.Equals(a[i], b[i])) return false;
            }
            return true;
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
                return "_FileDate";
            }
        }
    }
}
