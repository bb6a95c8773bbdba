/*
 * Describes one file entry in the package XML by name, CRC string, language and size, plus an
 * IsExist marker that defaults to RMLicenseCRCSizeType.None. Equals compares the four descriptive
 * values and leaves the marker out, so entries that differ only in IsExist count as equal.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;

    [Serializable]
    public class FileElement : IElement
    {
        private string name;
        private string crc;
        private Language id;
        private long size;
        private RMLicenseCRCSizeType isExist = RMLicenseCRCSizeType.None;

        public string ElementName
        {
            get
            {
                return "File";
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public string CRC
        {
            get
            {
                return this.crc;
            }
            set
            {
                this.crc = value;
            }
        }

        public Language Id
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

        public long Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size = value;
            }
        }

        public RMLicenseCRCSizeType IsExist
        {
            get { return isExist; }
            set { isExist = value; }
        }

        public override bool Equals(object obj)
        {
            FileElement element = obj as FileElement;
            bool flag = false;
            if (element != null)
            {
                // The checks short-circuit from left to right, so a Name mismatch stops the
                // comparison before CRC, Id or Size are read. Name and CRC use object.Equals, so
                // two null names match and two names that differ only in letter case do not.
                flag = (((object.Equals(this.Name, element.Name) && object.Equals(this.CRC, element.CRC)) && (this.Id == element.Id)) && (this.Size == element.Size));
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
