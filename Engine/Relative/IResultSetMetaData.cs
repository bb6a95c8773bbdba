using System;

namespace Parser.Relative
{
    //this interface like meta data for RowSet and have many
    public interface IResultSetMetaData
    {
        //return number of columns in this data set.
        int GetColumnCount();

        //return column type, like found in type info.
        int GetColumnType(int column);

        //return table name for this column.
        String GetTableName(int column);

        //return schema name for this column.
        String GetSchemaName(int column);

        //return col name for this column
        String GetColumnName(int column);
    }
}
