/*
 * Represents one row: a MetaData shared with the other rows of the same relation, plus a list of
 * DataItems in column order. Values are read by position or by name, with names resolved through
 * the metadata. Equality and hashing cover both the metadata and the values.
 */
using Parser.Item;
using Parser.Util;
using System.Text;
using System;

namespace Parser.Relative
{
    /// <summary>
    /// entire row of format structure
    /// </summary>
    class Tuple
    {
        private MetaData meta;
        // cursor accessable
        private List values;

        public Tuple(MetaData meta, List values)
		{
            this.meta = meta;
            this.values = values;
		}

        public DataItem getValue(String column)
		{
            int index = meta.getColumnIndex(column);
            return getValue(index);
		}

        public DataItem getValue(int index)
		{
            try
            {
                return (DataItem)this.values.get(index);
            }
            catch (Exception)
            {
                // Any failure, whether a bad index or a value that is not a DataItem, is reported
                // as a missing column.
                throw new SQLException("Can not find column which index is "+index);
            }
        }

        public int getColumnType(int index)
        {
            return meta.GetColumnType(index);
        }

        public int getColumnType(String column)
        {
            return meta.getColumnType(column);
        }

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            Iterator itr = this.values.iterator();
            while (itr.hasNext())
            {
                DataItem item = (DataItem)itr.next();
                buf.Append(item).Append(' ');
                // Pads each value to 11 characters: "42" is followed by one space and then eight
                // more. Values of 10 or more characters get only the single space.
                for (int index = 0; index < 10 - item.ToString().Length; index++)
                    buf.Append(' ');
            }
            return buf.ToString();
        }

        public override bool Equals(Object obj)
        {
            Tuple tup = obj as Tuple;
            if (tup != null)
            {
                MetaData thatMeta = tup.meta;
                List thatValues = tup.values;
                if (!this.meta.Equals(thatMeta))
                    return false;
                if (this.values.size() != thatValues.size())
                    return false;
                for (int i = 0; i < this.values.size(); i++)
                {
                    // Uses object Equals, so two NullItems count as equal here even though SQL eq
                    // would not.
                    if (!this.values.get(i).Equals(thatValues.get(i)))
                        return false;
                }
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The metadata hash XORed with the value hashes, covering the same fields Equals
            // compares.
            int code = this.meta.GetHashCode();
            for (int i = 0; i < values.size(); i++)
            {
                code ^= this.values.get(i).GetHashCode();
            }
            return code;
        }
    }
}
