namespace Telrevex.Mapping
{
    /// <summary>
    /// One language of the mapping interface: its code for the update catalog (Quest) and for the
    /// readme/license documents (LPS).
    /// </summary>
    public class LanguageMapping
    {
        private string quest;
        private string lps;

        public LanguageMapping(string quest, string lps)
        {
            this.quest = quest;
            this.lps = lps;
        }

        public string Quest
        {
            get { return quest; }
        }

        public string LPS
        {
            get { return lps; }
        }
    }
}
