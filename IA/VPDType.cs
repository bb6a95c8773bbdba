/*
 * Bundles a section, table, item and registry name as four public string fields, all set by the
 * constructor and still writable afterwards.
 */
namespace Evritra.TELREVEX.IA.IA
{
    public class VPDType
    {
        public string SectionName;
        public string TableName;
        public string ItemName;
        public string RegistryName;

        public VPDType(string strSectionName, string strTableName, string strItemName, string strRegistryName)
        {
            this.SectionName = strSectionName;
            this.TableName = strTableName;
            this.ItemName = strItemName;
            this.RegistryName = strRegistryName;
        }
    }
}
