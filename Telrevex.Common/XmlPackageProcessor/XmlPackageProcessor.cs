/*
 * Declares the exceptions raised for invalid package descriptors, missing required files and
 * failed conversions, along with the serializable lists that hold package elements. ElementList
 * wraps an untyped ArrayList of IElement. RuleList and FileList add typed indexers over that list,
 * and FileList also records its list type and a default language. PCDDescriptorVersionValue is a
 * lazily created singleton, guarded by a lock, that carries a descriptor version string.
 */
using System;
using System.Xml.Serialization;
using System.Security;
using System.Collections;
using System.Security.Cryptography;

namespace Telrevex.XmlPackageProcessor
{
    #region Exceptions
    /// <summary>
    /// Signals that passed package is not valid package descriptor
    /// </summary>
    public class InvalidPackageException : Exception
    {
        public InvalidPackageException()
            : base()
        {
        }

        public InvalidPackageException(String msg)
            : base(msg)
        {
        }

        public InvalidPackageException(String msg, Exception innerException)
            : base(msg, innerException)
        {
        }

    }

    /// <summary>
    /// Signals that one of files specified in Extract or Install declaration was not found
    /// </summary>
    public class RequiredFileNotFoundException : Exception
    {
        public RequiredFileNotFoundException()
            : base()
        {
        }

        public RequiredFileNotFoundException(String msg)
            : base(msg)
        {
        }

        public RequiredFileNotFoundException(String msg, Exception innerException)
            : base(msg, innerException)
        { }
    }

    public class PackageConversionException : Exception
    {
        public PackageConversionException()
            : base()
        {
        }

        public PackageConversionException(String msg)
            : base(msg)
        {
        }

        public PackageConversionException(String msg, Exception innerException)
            : base(msg, innerException)
        {
        }

    }
    #endregion

    #region Core Delegates, Interfaces, Classes
    [Serializable]
    public class ElementList : System.Collections.IEnumerable
    {
        /// <summary>
        /// Subclass constructors may replace this list outright. Element types are checked only
        /// when an item is read and cast, not when it is added.
        /// </summary>
        protected ArrayList list;

        public ElementList()
        {
            list = new ArrayList();
        }

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// Writing at or past the end appends instead of padding up to index i. For example,
        /// setting index 5 on a two-item list puts the element at index 2. An index inside the
        /// range overwrites, and a negative index throws from ArrayList.
        /// </summary>
        protected void addElementAt(int i, IElement element)
        {
            if (list.Count <= i)
            {
                list.Add(element);
                return;
            }

            list[i] = element;
        }

        protected IElement getElementAt(int i)
        {
            return (IElement)list[i];
        }

        public void Remove(IElement element)
        {
            list.Remove(element);
        }

        public void RemoveAt(int i)
        {
            list.RemoveAt(i);
        }

        public int IndexOf(IElement element)
        {
            return list.IndexOf(element);
        }

        /// <summary>
        /// Equality requires the exact same runtime type, so a RuleList never equals a FileList
        /// even with identical contents. Contents are then compared by Util.Misc.CompareArrays.
        /// </summary>
        public override bool Equals(Object obj)
        {
            bool retVal = false;

            if (obj != null && GetType().Equals(obj.GetType()))
            {
                ElementList rlOther = obj as ElementList;
                retVal = Util.Misc.CompareArrays(list.ToArray(), rlOther.list.ToArray(), false);
            }

            return retVal;
        }

        public override string ToString()
        {
            return base.ToString();
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public void clear()
        {
            list.Clear();
        }



        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
        #endregion
    }

    [Serializable]
    public class RuleList : ElementList
    {
        public RuleList()
        {
        }

        /// <summary>
        /// The setter goes through addElementAt, so assigning beyond Count appends rather than
        /// failing. The getter throws for an out-of-range index, and throws InvalidCastException if
        /// the stored item is not an IRule.
        /// </summary>
        public IRule this[int i]
        {
            set
            {
                this.addElementAt(i, value);
            }

            get
            {
                return (IRule)this.getElementAt(i);
            }
        }

        /// <summary>
        /// The new ArrayList is a copy of the array, so later changes to the array are not seen.
        /// Unlike Add, this keeps duplicates that are already in the array.
        /// </summary>
        public RuleList(IRule[] rules)
        {
            list = new ArrayList(rules);
        }

        /// <summary>
        /// A rule already present, as judged by its Equals, is skipped. Insert below does no such
        /// check.
        /// </summary>
        public void Add(IRule rule)
        {
            if (!list.Contains(rule))
                list.Add(rule);
        }

        public void Insert(int index, IRule rule)
        {
            list.Insert(index, rule);
        }
    }

    [Serializable]
    public class FileList : ElementList
    {
        FileListType type;
        Language defaultLanguage;

        public FileList(FileListType type)
        {
            this.type = type;
        }

        /// <summary>
        /// The list starts from a copy of files. Default stays unset until it is assigned.
        /// </summary>
        public FileList(FileListType type, FileElement[] files)
        {
            list = new ArrayList(files);
            this.type = type;
        }

        public FileListType Type
        {
            get { return type; }
        }

        public Language Default
        {
            set
            {
                defaultLanguage = value;
            }

            get
            {
                return defaultLanguage;
            }
        }

        public FileElement this[int i]
        {
            set
            {
                this.addElementAt(i, value);
            }

            get
            {
                return (FileElement)this.getElementAt(i);
            }
        }
    }

    /// <summary>
    ///原始包描述文件的版本
    /// </summary>
    ///
    [Serializable]
    public sealed class PCDDescriptorVersionValue
    {
        private string pcdVersion;

        /// <summary>
        /// Every get takes the lock, so concurrent first calls all receive the same instance.
        /// </summary>
        public static PCDDescriptorVersionValue Instance
        {
            get
            {
                lock (locker)
                {
                    if (instance == null)
                    {
                        instance = new PCDDescriptorVersionValue();
                    }
                    return instance;
                }
            }
        }

        public string PCDDescriptorVersion
        {
            get { return pcdVersion; }
            set { pcdVersion = value; }
        }

        private static PCDDescriptorVersionValue instance = null;
        private static readonly object locker = new object();
    }
    #endregion

}
