/*
 * Represents SQL NULL. Every comparison answers false, and every arithmetic operation returns this
 * same instance without looking at its operand, so a null absorbs any expression it enters. It
 * prints as an empty string.
 */
using System;

namespace Parser.Item
{
    class NullItem : DataItem
	{
        public NullItem()
        {
        }

        public override int getItemType()
        {
            return TypeInfo.NULL.getItemType();
        }

        public override bool isNull()
        {
            return true;
        }

        public override int comparition(DataItem item)
        {
            // Reports equal to anything, but the comparison operators below never consult it.
            return 0;
        }

        public override bool eq(MatheOperator item)
        {
            return false;
        }

        public override bool ne(MatheOperator item)
        {
            return false;
        }

        public override bool lt(MatheOperator item)
        {
            return false;
        }

        public override bool le(MatheOperator item)
        {
            return false;
        }

        public override bool gt(MatheOperator item)
        {
            return false;
        }

        public override bool ge(MatheOperator item)
        {
            return false;
        }

        public override MatheOperator plus(MatheOperator item)
        {
            return this;
        }

        public override MatheOperator minus(MatheOperator item)
        {
            return this;
        }

        public override MatheOperator star(MatheOperator item)
        {
            return this;
        }

        public override MatheOperator div(MatheOperator item)
        {
            return this;
        }

        public override MatheOperator negate()
        {
            return this;
        }

        public override DataItem evaluate()
        {
            return this;
        }

        public override String ToString()
        {
            return "";
        }

        public override bool Equals(Object obj)
        {
            // Object equality differs from SQL eq: any two NullItems are Equal, so nulls match in
            // Tuple.Equals and in hash tables even though eq between them is false.
            if (obj is NullItem)
                return true;
            return false;
        }

        public override Int32 GetHashCode()
        {
            // A constant hash, consistent with every NullItem being Equal to every other.
            return -1;
        }
    }
}
