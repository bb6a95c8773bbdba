/*
 * Represents a value's type so that expressions can be checked without data. The shared instances
 * wrap the type codes, and arithmetic on them returns the promoted type instead of a value.
 * Promotion follows the same REAL, INTEGER, STRING, NULL priority as DataVector, but an unmatched
 * pair yields UNDEF instead of throwing. Comparisons and LIKE have no meaning on types and throw
 * SQLException.
 */
using Parser.Relative;
using System;

namespace Parser.Item
{
    class TypeInfo : MatheOperator
    {
        public static TypeInfo INTEGER = new TypeInfo(IItem_Fields.INT);

        public static TypeInfo REAL = new TypeInfo(IItem_Fields.FLOAT);

        public static TypeInfo STRING = new TypeInfo(IItem_Fields.STRING);

        public static TypeInfo NULL = new TypeInfo(IItem_Fields.NULL);

        /// <summary>
        /// Code -1, returned by resultType when no known type matches.
        /// </summary>
        public static TypeInfo UNDEF = new TypeInfo(-1);

        private int type;

        /// <summary>
        /// The constructor is private, so outside code cannot create instances beyond the shared
        /// ones declared above.
        /// </summary>
        private TypeInfo(int type)
        {
            this.type = type;
        }

        /// <summary>
        /// For example, INTEGER with REAL gives REAL, and NULL with NULL gives NULL.
        /// </summary>
        private static TypeInfo resultType(int t1, int t2)
        {
            if (t1 == TypeInfo.REAL.type || t2 == TypeInfo.REAL.type)
                return TypeInfo.REAL;
            if (t1 == TypeInfo.INTEGER.type || t2 == TypeInfo.INTEGER.type)
                return TypeInfo.INTEGER;
            if (t1 == TypeInfo.STRING.type || t2 == TypeInfo.STRING.type)
                return TypeInfo.STRING;
            if (t1 == TypeInfo.NULL.type || t2 == TypeInfo.NULL.type)
                return TypeInfo.NULL;
            return TypeInfo.UNDEF;
        }

        public MatheOperator arithType(MatheOperator m)
        {
            // The operand must itself be a TypeInfo; a data value fails this cast with
            // InvalidCastException.
            TypeInfo t = (TypeInfo)m;
            return resultType(this.getItemType(), t.getItemType());
        }

        public MatheOperator plus(MatheOperator m)
        {
            return this.arithType(m);
        }

        public MatheOperator minus(MatheOperator m)
        {
            return this.arithType(m);
        }

        public MatheOperator star(MatheOperator m)
        {
            return this.arithType(m);
        }

        public MatheOperator div(MatheOperator m)
        {
            return this.arithType(m);
        }

        public MatheOperator negate()
        {
            // Negation never changes a type.
            return this;
        }

        public bool isNull()
        {
            return false;
        }

        public int getItemType()
        {
            return type;
        }

        //try print out element for debug
        public override String ToString()
        {
            return "type is " + type;
        }

        // error for unsupport operation
        public bool eq(MatheOperator item)
        {
            throw new SQLException("Invalidate compare operator");
        }

        public bool ne(MatheOperator item)
        {
            throw new SQLException("Invalidate compare operator");
        }

        public bool lt(MatheOperator item)
        {
            throw new SQLException("Invalidate compare operator");
        }

        public bool le(MatheOperator item)
        {
            throw new SQLException("Invalidate compare operator");
        }

        public bool gt(MatheOperator item)
        {
            throw new SQLException("Invalidate compare operator");
        }

        public bool ge(MatheOperator item)
        {
            throw new SQLException("Invalidate compare operator");
        }

        public bool like(MatheOperator pattern, MatheOperator escape, bool wantMatch)
        {
            throw new SQLException("Invalidate compare operator");
        }

        // compare tow type information element
        public override bool Equals(Object obj)
        {
            TypeInfo thatType = obj as TypeInfo;
            if (thatType != null)
            {
                // Two instances are Equal when their type codes match, regardless of instance
                // identity.
                return this.getItemType() == thatType.getItemType();
            }
            return false;
        }

        public override Int32 GetHashCode()
        {
            return this.getItemType().GetHashCode();
        }
    }
}
