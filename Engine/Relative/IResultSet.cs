using System;

namespace Parser.Relative
{
    /// <summary>
    /// Forward-only cursor; the column readers apply to the row that the last Next moved to.
    /// </summary>
    public interface IResultSet
    {
        //if this operator on a iterator, it will call Next to get next position first.
        //For the first time to use this iterator to access data. It will move to the first data.
        //If there is some data, return ture, else return false.
        bool Next();

        //close source which hold by this object
        void Close();

        bool WasNull();

        //get string data by index, or by name
        String GetString(int columnIndex);
        //get integer data by index, or by name.
        int GetInt(int columnIndex);
        //get float data by index, or by name.
        float GetFloat(int columnIndex);

        //get string data by index, or by name
        String GetString(String columnName);
        //get integer data by index, or by name.
        int GetInt(String columnName);
        //get float data by index, or by name.
        float GetFloat(String columnName);

        //get meta data for this iterator
        IResultSetMetaData GetMetaData();

        //get data in object format
        object GetObject(int columnIndex);

        //get data in object fotmat
        object GetObject(String columnName);

        //find column index
        int FindColumn(String columnName);
    }
}
