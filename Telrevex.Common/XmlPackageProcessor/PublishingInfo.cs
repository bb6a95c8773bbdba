/*
 * Carries publishing metadata for the PublishingInfo element: arrays of operating-system names,
 * MTM strings and OS languages. Two instances are equal only when all three arrays match.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;
    using Telrevex.XmlPackageProcessor.Util;

    [Serializable]
    public class PublishingInfoElement : IElement
    {
        private string[] oss;
        private string[] mtms;
        private Language[] osLangs;

        public string ElementName
        {
            get
            {
                return "PublishingInfo";
            }
        }

        public string[] OSs
        {
            get
            {
                return this.oss;
            }
            set
            {
                this.oss = value;
            }
        }

        public string[] MTMs
        {
            get
            {
                return this.mtms;
            }
            set
            {
                this.mtms = value;
            }
        }

        public Language[] OSLangs
        {
            get
            {
                return this.osLangs;
            }
            set
            {
                this.osLangs = value;
            }
        }

        public override bool Equals(object obj)
        {
            PublishingInfoElement element = obj as PublishingInfoElement;
            bool flag = false;
            if (element != null)
            {
                // OSs and MTMs go through Misc.CompareArrays; OSLangs is checked by hand below.
                flag = Misc.CompareArrays(this.OSs, element.OSs, false) && Misc.CompareArrays(this.MTMs, element.MTMs, false);
                // Languages are matched position by position only when both arrays exist and have
                // the same length. Otherwise the result stays true only if both are null, because
                // the references are then equal. One null array, or lengths of 2 against 3, gives
                // false.
                if ((((flag && (this.OSLangs != null)) && (element.OSLangs != null)) && (this.OSLangs.Length == element.OSLangs.Length)))
                {
                    for (int i = 0; (i < this.OSLangs.Length) && flag; i++)
                    {
                        flag = object.Equals(this.OSLangs[i], element.OSLangs[i]);
                    }
                }
                else if (flag && (this.OSLangs != element.OSLangs))
                {
                    flag = false;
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
    }
}
