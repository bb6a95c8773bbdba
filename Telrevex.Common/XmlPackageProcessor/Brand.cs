namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Define the branch of the files.
    /// </summary>
    public enum Brand
    {
        /// <summary>
        /// ThinkPad and ThinkCentre
        /// </summary>
        All = 1,

        /// <summary>
        /// ThinkPad only
        /// </summary>
        Think = 2,

        EvritraNotebook = 3,

        /// <summary>
        /// Lenovodesktop
        /// </summary>
        Lenovodesktop = 4,
        HP = 5
    }
}
