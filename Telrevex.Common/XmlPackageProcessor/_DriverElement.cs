/*
 * Method rule for the _Driver element that identifies a driver either by File or by ServiceName
 * and checks it by Level or by Version, with an optional date and a set of hardware IDs. The
 * setters keep each pair exclusive: giving one member of a pair a non-null value nulls the other.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;
    using Telrevex.XmlPackageProcessor.Util;

    [Serializable]
    public class _DriverElement : IRule, IElement
    {
        private string file;
        private string serviceName;
        /// <summary>
        /// Defaults to the time of construction, so a freshly built element carries a date even
        /// while HasDate is false.
        /// </summary>
        private DateTime date = DateTime.Now;
        private string[] hardwareID;
        private string level;
        private string version;
        /// <summary>
        /// Kept separately from Date, so Date holds a value whether or not this flag is set; Equals
        /// does not look at it.
        /// </summary>
        private bool hasDate;
        private string[] comment;

        public bool HasDate
        {
            get
            {
                return this.hasDate;
            }
            set
            {
                this.hasDate = value;
            }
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
                // Example: setting ServiceName and then File leaves ServiceName null, while
                // assigning null to File keeps the current ServiceName.
                if (value != null)
                {
                    this.serviceName = null;
                }
            }
        }

        public string ServiceName
        {
            get
            {
                return this.serviceName;
            }
            set
            {
                this.serviceName = value;
                if (value != null)
                {
                    this.file = null;
                }
            }
        }

        public string[] HardwareID
        {
            get
            {
                return this.hardwareID;
            }
            set
            {
                this.hardwareID = value;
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
                // Same exclusion as File and ServiceName: Version is cleared only when a non-null
                // level is given, so the two are never both non-null through these setters.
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

        public DateTime Date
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
            _DriverElement element = obj as _DriverElement;
            bool flag = false;
            if (element != null)
            {
                // Compares Level, Version, File, ServiceName and Date; HardwareID, HasDate and
                // Comment are ignored. Date is compared by ticks, so two elements built a moment
                // apart and left with their default dates are not equal.
                flag = object.Equals(this.Level, element.Level) && object.Equals(this.Version, element.Version) && object.Equals(this.File, element.File) && object.Equals(this.ServiceName, element.ServiceName) && object.Equals(this.Date, element.Date);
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
                return "_Driver";
            }
        }
    }
}
