/*
 * Groups a package's file entries into four lists: installers, readmes, licenses and externals. No
 * list is created up front, so each property reads null until it is assigned.
 */
namespace Telrevex.XmlPackageProcessor
{
    using System;

    [Serializable]
    public class FilesElement : IElement
    {
        private FileList installers;
        private FileList readmes;
        private FileList licenses;
        private FileList externals;

        public string ElementName
        {
            get
            {
                return "Files";
            }
        }

        public FileList Installers
        {
            get
            {
                return this.installers;
            }
            set
            {
                this.installers = value;
            }
        }

        public FileList Readmes
        {
            get
            {
                return this.readmes;
            }
            set
            {
                this.readmes = value;
            }
        }

        public FileList Licenses
        {
            get
            {
                return this.licenses;
            }
            set
            {
                this.licenses = value;
            }
        }

        public FileList Externals
        {
            get
            {
                return this.externals;
            }
            set
            {
                this.externals = value;
            }
        }

        public override bool Equals(object obj)
        {
            FilesElement element = obj as FilesElement;
            bool flag = false;
            if (element != null)
            {
                // All four lists must match through object.Equals, checked in order. Two null
                // lists count as equal, a null list never equals an empty one, and two non-null
                // lists are compared by FileList's own Equals.
                flag = (((object.Equals(this.Installers, element.Installers) && object.Equals(this.Readmes, element.Readmes)) && object.Equals(this.Licenses, element.Licenses)) && object.Equals(this.Externals, element.Externals));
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
