namespace Telrevex.XmlPackageProcessor
{
  /// <summary>
  /// The type of packages.
  /// Each digit denotes a different group.
  /// </summary> 
  public enum FileListType
  {
    /// <summary>
    /// The files for installer
    /// </summary>
    Installer = 0,

    /// <summary>
    /// The files for license
    /// </summary>
    License = 1,

    /// <summary>
    /// The files for readme
    /// </summary>
    Readme = 2,

    /// <summary>
    /// The files are external
    /// </summary>
    External = 3,

    /// <summary>
    /// Values are explicit and consecutive, so a new list type should take the next unused number,
    /// 5.
    /// </summary>
    ExtrasImage = 4
  }
}
