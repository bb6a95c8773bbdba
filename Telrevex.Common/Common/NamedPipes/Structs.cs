using System;
using System.Security.Permissions;

using Microsoft.Win32.SafeHandles;

namespace Telrevex.Common.NamedPipes
{
  /// <summary>
  /// The SECURITY_DESCRIPTOR structure contains the security information
  /// associated with an object. Applications use this structure to set and 
  /// query an object's security status. 
  /// </summary>
  public struct SECURITY_DESCRIPTOR
  {
    /// <summary>
    /// Field order sets the sequential memory layout, so reordering or adding fields changes the
    /// size and offsets of the structure.
    /// </summary>
    byte revision;
    byte size;
    ushort control;
    IntPtr owner;
    IntPtr group;
    IntPtr sacl;
    IntPtr dacl;
  }

  /// <summary>
  /// The SECURITY_ATTRIBUTES structure contains the security descriptor for an object 
  /// and specifies whether the handle retrieved by specifying this structure is inheritable.
  /// </summary>
  public struct SECURITY_ATTRIBUTES
  {
    /// <summary>
    /// Win32 expects nLength to hold the size of this structure in bytes, and nothing here fills it
    /// in.
    /// </summary>
    public int nLength;
    public IntPtr lpSecurityDescriptor;
    public bool bInheritHandle;
  }
}
