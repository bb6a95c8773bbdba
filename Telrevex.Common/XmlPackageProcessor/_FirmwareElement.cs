/*
 * Method rule for the _Firmware element that holds hardware IDs, a Version string and a
 * HexToDecimal flag that starts as true.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;
    using Telrevex.XmlPackageProcessor.Util;

    [Serializable]
    public class _FirmwareElement : IRule, IElement
    {
        private string[] hardwareIDs;
        private string version;
        private string[] comment;
        private bool hexToDecimal = true;

        public string[] HardwareIDs
        {
            get
            {
                return this.hardwareIDs;
            }
            set
            {
                this.hardwareIDs = value;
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

        public bool HexToDecimal
        {
            get { return hexToDecimal; }
            set { hexToDecimal = value; }
        }

        public override bool Equals(object obj)
        {
            _FirmwareElement element = obj as _FirmwareElement;
            bool flag = false;
            if (element != null)
            {
                // Equality looks at Version alone, through object.Equals. HardwareIDs,
                // HexToDecimal and Comment are ignored, so two elements with the same version but
                // different hardware IDs compare equal.
                flag = object.Equals(this.Version, element.Version);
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
                return "_Firmware";
            }
        }
    }
}
