namespace Telrevex.Mapping
{
    /// <summary>
    /// The operating system as eGather names it (e.g. WIN10-PRO), the key of MappingParser.OSs.
    /// </summary>
    public class OSeGatherer
    {
        private string osTvtia;

        public string OSTvtia
        {
            get { return osTvtia; }
            set { osTvtia = value; }
        }
    }
}
