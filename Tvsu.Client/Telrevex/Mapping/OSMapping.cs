namespace Telrevex.Mapping
{
    /// <summary>
    /// One operating system of the mapping interface: the eGather name it covers (Tvtia), its name for the
    /// update catalog (OSQuest) and for the package descriptors (OSPCDPackSpec).
    /// </summary>
    public class OSMapping
    {
        private string tvtia;
        private string osQuest;
        private string osPCDPackSpec;

        public OSMapping(string tvtia, string osQuest, string osPCDPackSpec)
        {
            this.tvtia = tvtia;
            this.osQuest = osQuest;
            this.osPCDPackSpec = osPCDPackSpec;
        }

        public string OSQuest
        {
            get { return osQuest; }
        }

        public string OSPCDPackSpec
        {
            get { return osPCDPackSpec; }
        }

        /// <summary>
        /// eGather adds the edition and service pack to the family (WIN10-PRO, WIN7-PRO.SP1).
        /// </summary>
        public bool Covers(string osTvtia)
        {
            if (osTvtia == null)
            {
                return false;
            }
            string os = osTvtia.Trim().ToUpperInvariant();
            string family = tvtia.ToUpperInvariant();
            return os == family || os.StartsWith(family + "-") || os.StartsWith(family + ".");
        }
    }
}
