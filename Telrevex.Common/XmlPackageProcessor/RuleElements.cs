/*
 * Defines serializable element classes for descriptor rules and for language-tagged header texts
 * and commands. Each class reports its XML tag through ElementName and renders itself by passing
 * itself to XmlEngine.GetXml. Each class also overrides Equals to compare its content fields.
 * Comment arrays never take part in equality, array fields are compared with Misc.CompareArrays,
 * and scalar fields are compared with Object.Equals or ==. Every IRule class here reports
 * RuleType.Method, and every class keeps the base object's GetHashCode.
 */
using System;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
    #region _RegistryKeyValue
    /// <summary>
    /// Registry value rule. KeyValue, Level and Version are mutually exclusive: giving one of them
    /// a non-null value clears the other two, while assigning null clears nothing.
    /// </summary>
    [Serializable]
    public class _RegistryKeyValueElement : IRule
    {
        private string key;
        private string keyName;
        private string keyValue;
        /// <summary>
        /// KeyType value compared with == in Equals, so it has no null case.
        /// </summary>
        private KeyType type;
        private string level;
        private string version;
        private string[] comment;

        public string KeyName
        {
            get { return keyName; }
            set { keyName = value; }
        }
        public string Key
        {
            get { return key; }
            set { key = value; }
        }
        public string KeyValue
        {
            get { return keyValue; }
            // Example: after Level = "2", setting KeyValue = "abc" sets both level and version to
            // null.
            set { keyValue = value; if (value != null) { level = null; version = null; } }
        }
        public string Level
        {
            get { return level; }
            set { level = value; if (value != null) { version = null; keyValue = null; } }
        }
        public string Version
        {
            get { return version; }
            set { version = value; if (value != null) { level = null; keyValue = null; } }
        }
        public KeyType Type
        {
            get { return type; }
            set { type = value; }
        }

        public string[] Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        #region IRule Members
        public override bool Equals(object obj)
        {
            _RegistryKeyValueElement rule = obj as _RegistryKeyValueElement;
            bool ret = false;

            if (rule != null)
            {
                // All six content fields must match, and Object.Equals treats two nulls as equal.
                // When values are set through the properties, at most one of KeyValue, Level and
                // Version is non-null on each side.
                ret = Object.Equals(this.Key, rule.Key) && Object.Equals(this.KeyName,rule.KeyName)
                    && Object.Equals(this.KeyValue, rule.KeyValue) 
                    && Object.Equals(this.Level, rule.Level)
                    && Object.Equals(this.Version, rule.Version)
                    && this.Type == rule.Type;
            }
            return ret;
        }

        public override string ToString()
        {
            // GetXml wraps any writer error in PackageConversionException, so this ToString and
            // every other ToString in this file can throw.
            return XmlEngine.GetXml(this);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
        #region IElement Members

        public string ElementName
        { 
			get 
			{
				return "_RegistryKeyValue";
			}
        }

        public RuleType RuleType
        {
            get { return XmlPackageProcessor.RuleType.Method; }
        }
        #endregion
    }

    #endregion

    #region _SupportedSystems
    /// <summary>
    /// Supported-systems rule whose equality depends only on the System array; instances that
    /// differ only in Comment are equal.
    /// </summary>
    [Serializable]
    public class _SupportedSystemsElement : IRule
    {
        private string[] system;
        private string[] comment;

        public string[] System
        {
            get { return system; }
            set { system = value; }
        }

        public string[] Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        #region IRule Members
        public override bool Equals(object obj)
        {
            _SupportedSystemsElement rule = obj as _SupportedSystemsElement;
            bool ret = false;

            if (rule != null)
            {
                // A null or non-matching obj gives false before any array is compared, because as
                // yields null.
                ret=Misc.CompareArrays(this.System, rule.System, false);
            }
            return ret;
        }

        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
        #region IElement Members

        public string ElementName
        { 
			get 
			{
				return "_SupportedSystems";
			}
        }

        public RuleType RuleType
        {
            get { return XmlPackageProcessor.RuleType.Method; }
        }
        #endregion
    }

    #endregion
    #region _SystemVendor
    /// <summary>
    /// Vendor rule: equality depends only on the Name array, and Comment is carried but ignored.
    /// </summary>
    [Serializable]
    public class _SystemVendorElement : IRule
    {
        private string[] name;
        private string[] comment;

        public string[] Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        public string[] Name
        {
            get { return name; }
            set { name = value; }
        }
        #region IRule Members
        public override bool Equals(object obj)
        {
            _SystemVendorElement rule = obj as _SystemVendorElement;
            bool ret = false;

            if (rule != null)
            {
                ret = Misc.CompareArrays(this.Name, rule.Name, false);
            }
            return ret;
        }

        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
        #region IElement Members

        public string ElementName
        {
			get 
			{
				return "_SystemVendor";
			}
		}

        public RuleType RuleType
        {
            get { return XmlPackageProcessor.RuleType.Method; }
        }
        #endregion
    }

    #endregion
    #region _FreeSpace
    /// <summary>
    /// Free-space rule holding a comparison operator and a disk-space amount, both kept as strings
    /// and not parsed here.
    /// </summary>
    [Serializable]
    public class _FreeSpaceElement : IRule
    {
        /// <summary>
        /// Defaults to "GT", so an element built without setting OperatorFS still compares with
        /// that operator.
        /// </summary>
        private string operatorFS = "GT";
        private string diskSpace;
        private string[] comment;

        public string OperatorFS
        {
            get { return operatorFS; }
            set { operatorFS = value; }
        }
        public string DiskSpace
        {
            get { return diskSpace; }
            set { diskSpace = value; }
        }

        public string[] Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        #region IRule Members
        public override bool Equals(object obj)
        {
            _FreeSpaceElement rule = obj as _FreeSpaceElement;
            bool ret = false;

            if (rule != null)
            {
                // Example: two elements with DiskSpace "100" are unequal if one sets OperatorFS to
                // "LT" and the other keeps the default "GT".
                ret = Object.Equals(this.DiskSpace, rule.DiskSpace)
                    && Object.Equals(this.OperatorFS,rule.OperatorFS);
            }
            return ret;
        }

        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
        #region IElement Members

        public RuleType RuleType
        {
            get { return XmlPackageProcessor.RuleType.Method; }
        }

        public string ElementName
        {
            get
            {
                return "_FreeSpace";
            }
        }
        #endregion
    }
    #endregion
    #region _MemDetect
    /// <summary>
    /// Memory rule with the same shape as _FreeSpaceElement, using Memory in place of DiskSpace;
    /// OperatorMD also defaults to "GT".
    /// </summary>
    [Serializable]
    public class _MemDetectElement : IRule
    {
        private string operatorMD = "GT";
        private string memory;
        private string[] comment;

        public string OperatorMD
        {
            get { return operatorMD; }
            set { operatorMD = value; }
        }
        public string Memory
        {
            get { return memory; }
            set { memory = value; }
        }

        public string[] Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        #region IRule Members
        public override bool Equals(object obj)
        {
            _MemDetectElement rule = obj as _MemDetectElement;
            bool ret = false;

            if (rule != null)
            {
                // Memory is compared as a string, so "512" and "0512" count as different values.
                ret = Object.Equals(this.Memory, rule.Memory)
                     && Object.Equals(this.OperatorMD, rule.OperatorMD);
            }
            return ret;
        }

        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
        #region IElement Members

        public RuleType RuleType
        {
            get { return XmlPackageProcessor.RuleType.Method; }
        }

        public string ElementName
        {
            get
            {
                return "_MemDetect";
            }
        }
        #endregion
    }
    #endregion
    #region _OpticalDriveDetection
    /// <summary>
    /// Optical-drive rule holding two string arrays; equality needs both DriveType and DeviceName
    /// to match under Misc.CompareArrays.
    /// </summary>
    [Serializable]
    public class _OpticalDriveDetectionElement : IRule
    {
        private string[] driveType;
        private string[] deviceName;
        private string[] comment;

        public string[] DriveType
        {
            get { return driveType; }
            set { driveType = value; }
        }
        public string[] DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; }
        }

        public string[] Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        #region IRule Members
        public override bool Equals(object obj)
        {
            _OpticalDriveDetectionElement rule = obj as _OpticalDriveDetectionElement;
            bool ret = false;

            if (rule != null)
            {
                ret = Misc.CompareArrays(this.DriveType, rule.DriveType, false)
                    && Misc.CompareArrays(this.DeviceName, rule.DeviceName, false);
            }
            return ret;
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
            get { return XmlPackageProcessor.RuleType.Method; }
        }

        #endregion
        #region IElement Members

        public string ElementName
        {
            get
            {
                return "_OpticalDriveDetection";
            }
        }
        #endregion
    }

    #endregion
    #region _Ioctl
    /// <summary>
    /// IOCTL rule holding a list of DeviceElement entries. Equality compares the Devices arrays,
    /// and each DeviceElement has its own content-based Equals.
    /// </summary>
    [Serializable]
    public class _IoctlElement : IRule
    {
        private DeviceElement[] devices;
        private string[] comment;

        public DeviceElement[] Devices
        {
            get { return devices; }
            set { devices = value; }
        }

        public string[] Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        #region IRule Members
        public override bool Equals(object obj)
        {
            _IoctlElement rule = obj as _IoctlElement;
            bool ret = false;

            if (rule != null)
            {
               ret = Misc.CompareArrays(this.Devices, rule.Devices, false);
            }
            return ret;
        }
        #endregion

        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #region IElement Members

        public RuleType RuleType
        {
            get { return XmlPackageProcessor.RuleType.Method; }
        }

        public string ElementName
        {
            get
            {
                return "_Ioctl";
            }
        }
        #endregion
    }
    #endregion
    #region DeviceElement

    /// <summary>
    /// Device entry used in _IoctlElement.Devices; it implements IRule itself and writes under its
    /// own tag, "Device".
    /// </summary>
    [Serializable]
    public class DeviceElement : IRule
    {
        private DeviceType type;
        /// <summary>
        /// -1 means no index. A freshly created element has index 0, so HasIndex is true until
        /// Index is set to -1.
        /// </summary>
        private int index;
        private string parameter;

        public DeviceType Type
        {
            get { return type; }
            set { type = value; }
        }
        /// <summary>
        /// Any value other than -1, including 0 and other negative numbers, counts as having an
        /// index.
        /// </summary>
        public bool HasIndex
        {
            get
            {
                if (index == -1)
                    return false;
                else
                    return true;
            }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public string Parameter
        {
            get { return parameter; }
            set { parameter = value; }
        }
        #region IRule Members

        /// <summary>
        /// Returns false for null or another type; otherwise type, index and parameter must match,
        /// with parameter compared by string value through ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            DeviceElement device = obj as DeviceElement;

            if (device == null && this != null)
                return false;
            return type == device.type && index == device.index && parameter == device.parameter;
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
            get { return XmlPackageProcessor.RuleType.Method; }
        }
        #endregion
        #region IElement Members

        public string ElementName
        {
            get
            {
                return "Device";
            }
        }
        #endregion
    }
    #endregion
    #region HeaderElement
    #region DescElement
    /// <summary>
    /// Localized description: one text value tagged with a Language id.
    /// </summary>
    [Serializable]
    public class DescElement : IElement
    {
        private string desc;
        private Language id;

        public string Value
        {
            get { return desc; }
            set { desc = value; }
        }
        public Language Id
        {
            get { return id; }
            set { id = value; }
        }
        #region IElement Members

        public override bool Equals(object obj)
        {
            DescElement desc = obj as DescElement;

            // Equal only when the text and the Id both match; a null on both sides counts as a
            // match for the text.
            return desc != null && (Object.Equals(this.Value, desc.Value) && this.Id == desc.Id);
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
                return "Desc";
            }
        }
        #endregion
    }

    #endregion
    #region TextElement
    /// <summary>
    /// Same shape as DescElement, but its text property is named Desc and it is written under the
    /// tag TEXT.
    /// </summary>
    [Serializable]
    public class TextElement : IElement
    {
        private string text;
        private Language id;

        public string Desc
        {
            get { return text; }
            set { text = value; }
        }
        public Language Id
        {
            get { return id; }
            set { id = value; }
        }
        #region IElement Members

        public override bool Equals(object obj)
        {
            TextElement element = obj as TextElement;

            return element != null && (Object.Equals(this.Desc, element.Desc) && this.Id == element.Id);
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
                return "TEXT";
            }
        }
        #endregion
    }

    #endregion
    #region UrlTextElment
    /// <summary>
    /// Language-tagged text written under the tag URL; equality needs both Desc and Id to match.
    /// </summary>
    [Serializable]
    public class UrlTextElement : IElement
    {
        private string urlText;
        private Language id;

        public string Desc
        {
            get { return urlText; }
            set { urlText = value; }
        }
        public Language Id
        {
            get { return id; }
            set { id = value; }
        }
        #region IElement Members

        public override bool Equals(object obj)
        {
            UrlTextElement element = obj as UrlTextElement;

            return element != null && (Object.Equals(this.Desc, element.Desc) && this.Id == element.Id);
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
                return "URL";
            }
        }
        #endregion
    }

    #endregion
    #region CmdlineElement
    /// <summary>
    /// Language-tagged command line together with a UserContext flag; unlike the other text
    /// elements, the flag also takes part in equality.
    /// </summary>
    [Serializable]
    public class CmdlineElement : IElement
    {
        private string command;
        private Language id;
        /// <summary>
        /// Defaults to false when not set.
        /// </summary>
        private bool userContext;
        public string Commad
        {
            get { return command; }
            set { command = value; }
        }
        public Language Id
        {
            get { return id; }
            set { id = value; }
        }

        public bool UserContext
        {
            get { return userContext; }
            set { userContext = value; }
        }
        #region IElement Members
        public override bool Equals(object obj)
        {
            CmdlineElement element = obj as CmdlineElement;

            return element != null && (Object.Equals(this.Commad, element.Commad) && this.Id == element.Id && this.UserContext == element.userContext);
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
                return "Cmdline";
            }
        }
        #endregion
    }

    #endregion
    #region INFCmdElement
    /// <summary>
    /// Holds an INF file name, an MFG value and a DeviceDesc array under a Language id; it is an
    /// IElement only, not an IRule.
    /// </summary>
    [Serializable]
    public class INFCmdElement : IElement
    {
        private string infFile;
        private string mfg;
        private string[] deviceDesc;
        private Language id;

        public string INFfile
        {
            get { return infFile; }
            set { infFile = value; }
        }
        public string MFG
        {
            get { return mfg; }
            set { mfg = value; }
        }

        public string[] DeviceDesc
        {
            get { return deviceDesc; }
            set { deviceDesc = value; }
        }
        public Language Id
        {
            get { return id; }
            set { id = value; }
        }
        public override bool Equals(object obj)
        {
            INFCmdElement element = obj as INFCmdElement;

            // All four fields must match. Id is checked first, so differing languages return false
            // before any string or array is compared.
            return element != null && (this.Id == element.Id && Object.Equals(this.INFfile,element.INFfile) && Object.Equals(this.MFG,element.MFG) &&
                Misc.CompareArrays(this.DeviceDesc, element.DeviceDesc, false));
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
                return "INFCmd";
            }
        }
    }
    #endregion
    #endregion
}
