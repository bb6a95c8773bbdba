/*
 * Pairs a section and table name with a result set and a validity flag that are filled in after
 * construction.
 */
namespace Evritra.TELREVEX.IA.IA
{
    public class TableType
    {
        public string SectionName;
        public string TableName;
        public Parser.Relative.IResultSet ResultSet;
        public bool IsValid;

        /// <summary>
        /// Only the names are set here; ResultSet stays null and IsValid false until AddResultSet
        /// and SetStatus are called.
        /// </summary>
        public TableType(string strSectionName, string strTableName)
        {
            this.SectionName = strSectionName;
            this.TableName = strTableName;
        }

        public void AddResultSet(Parser.Relative.IResultSet rs)
        {
            this.ResultSet = rs;
        }

        public void SetStatus(bool bIsValid)
        {
            this.IsValid = bIsValid;
        }         
    }
}
