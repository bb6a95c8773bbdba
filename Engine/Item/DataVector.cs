/*
 * Holds one column of values together with its aggregate state, name, id and type code. Arithmetic
 * works element by element over the shorter of the two vectors, with resultState deriving the
 * result's state and resultType its type. Comparisons first reduce each side to one DataItem
 * through toDataItem, so they succeed only for a vector in state -1 or a one-element vector in
 * state 1. Equals and GetHashCode compare contents, not identity.
 */
using Parser.Relative;
using System;
using System.Text;

namespace Parser.Item
{
    class DataVector : MatheOperator
    {
        /// <summary>
        /// The array is held by reference: the constructor stores the caller's array and
        /// vectorValue hands it back, so writes through either are seen by the vector. The
        /// arithmetic methods rely on this to fill their results.
        /// </summary>
        private DataItem[] values;

        //represent data state, 0 for no aggregate(SUM, AVG), 
        //1 for aggregated but yet group by, 2 for a result of a group by operation
        private int state;

        private String name;

        /// <summary>
        /// Opaque identifier that SliceList passes on into the column metadata; this class never
        /// inspects it.
        /// </summary>
        private Object vecID;

        private int type = -1;

        public DataVector(DataItem[] items, int state, int type)
        {
            this.values = items;
            this.state = state;
            this.type = type;
        }

        public int getState()
        {
            return state;
        }

        public void setID(Object id)
        {
            vecID = id;
        }

        public Object getID()
        {
            return vecID;
        }

        public void setName(String name)
        {
            this.name = name;
        }

        public String getName()
        {
            return name;
        }

        /// <summary>
        /// Promotes two type codes by the fixed priority REAL, INTEGER, STRING, NULL, and the first
        /// match on either side wins. For example, INTEGER with REAL gives REAL, and NULL with
        /// STRING gives STRING. A pair matching none of the four throws.
        /// </summary>
        private static int resultType(int t1, int t2)
        {
            if (t1 == TypeInfo.REAL.getItemType() || t2 == TypeInfo.REAL.getItemType())
                return TypeInfo.REAL.getItemType();
            if (t1 == TypeInfo.INTEGER.getItemType() || t2 == TypeInfo.INTEGER.getItemType())
                return TypeInfo.INTEGER.getItemType();
            if (t1 == TypeInfo.STRING.getItemType() || t2 == TypeInfo.STRING.getItemType())
                return TypeInfo.STRING.getItemType();
            if (t1 == TypeInfo.NULL.getItemType() || t2 == TypeInfo.NULL.getItemType())
                return TypeInfo.NULL.getItemType();
            throw new SQLException("Unknow data type information");
        }

        /// <summary>
        /// Merges aggregate states: equal states pass through, and state -1 yields to the other
        /// side, so (-1, 1) gives 1. Two different non-negative states, such as 0 for a plain
        /// column against 1 for an aggregate, cannot be combined.
        /// </summary>
        private static int resultState(int st1, int st2)
        {
            if (st1 == st2) return st1;
            if (st1 == -1 || st2 == -1)
            {
                if (st1 > st2)
                    return st1;
                else
                    return st2;
            }
            throw new SQLException("Not a GROUP BY expression");
        }

        public MatheOperator plus(MatheOperator m)
        {
            // The operand must be a DataVector; any other MatheOperator fails this cast with
            // InvalidCastException.
            DataVector vec = (DataVector)m;
            // Only the overlapping prefix is computed: lengths 3 and 5 give a 3-element result,
            // and the extra elements are dropped.
            int size = this.length() < vec.length() ? this.length() : vec.length();
            DataVector result =
            new DataVector(new DataItem[size], resultState(this.state, vec.getState()),
               resultType(this.type, vec.getItemType()));
            DataItem[] vecValues = vec.vectorValue();
            for (int i = 0; i < size; i++)
            {
                // Each element's own arithmetic decides the result for its row, including null
                // propagation and integer-to-real promotion.
                result.vectorValue()[i] = ((DataItem)this.values[i].plus(vecValues[i]));
            }
            return result;
        }

        public MatheOperator minus(MatheOperator m)
        {
            DataVector vec = (DataVector)m;
            int size = this.length() < vec.length() ? this.length() : vec.length();
            DataVector result =
            new DataVector(new DataItem[size], resultState(this.state, vec.getState()),
               resultType(this.type, vec.getItemType()));
            DataItem[] vecValues = vec.vectorValue();
            for (int i = 0; i < size; i++)
            {
                result.vectorValue()[i] = ((DataItem)this.values[i].minus(vecValues[i]));
            }
            return result;
        }

        public MatheOperator star(MatheOperator m)
        {
            DataVector vec = (DataVector)m;
            int size = this.length() < vec.length() ? this.length() : vec.length();
            DataVector result =
            new DataVector(new DataItem[size], resultState(this.state, vec.getState()),
               resultType(this.type, vec.getItemType()));
            DataItem[] vecValues = vec.vectorValue();
            for (int i = 0; i < size; i++)
            {
                result.vectorValue()[i] = ((DataItem)this.values[i].star(vecValues[i]));
            }
            return result;
        }

        public MatheOperator div(MatheOperator m)
        {
            DataVector vec = (DataVector)m;
            int size = this.length() < vec.length() ? this.length() : vec.length();
            DataVector result =
            new DataVector(new DataItem[size], resultState(this.state, vec.getState()),
               resultType(this.type, vec.getItemType()));
            DataItem[] vecValues = vec.vectorValue();
            for (int i = 0; i < size; i++)
            {
                result.vectorValue()[i] = ((DataItem)this.values[i].div(vecValues[i]));
            }
            return result;
        }

        public MatheOperator negate()
        {
            DataVector result = new DataVector(new DataItem[this.values.Length], state, type);
            for (int i = 0; i < this.values.Length; i++)
            {
                result.vectorValue()[i] = ((DataItem)this.values[i].negate());
            }
            return result;
        }

        /// <summary>
        /// Nullness comes from the vector's declared type, not from its elements, so a vector of
        /// NullItems typed as INTEGER is not null.
        /// </summary>
        public bool isNull()
        {
            if (this.getItemType() == TypeInfo.NULL.getItemType())
                return true;
            return false;
        }

        public int length()
        {
            return values.Length;
        }

        public DataItem[] vectorValue()
        {
            return values;
        }

        public int getItemType()
        {
            return type;
        }

        // tell a way to print this kind of element.
        // I want get some general output.
        public override String ToString()
        {
            StringBuilder buf = new StringBuilder();

            for (int i = 0; i < values.Length; i++)
            {
                // Each element is followed by a space, as in "1 2 3 "; a NullItem prints as empty,
                // which leaves just its space.
                buf.Append(this.values[i]).Append(" ");
            }
            return buf.ToString();
        }

        /// <summary>
        /// Turns a failed cast into an SQLException, so comparing against a non-vector operand
        /// reports an SQL error.
        /// </summary>
        private static DataVector convert(MatheOperator item)
        {
            try
            {
                return (DataVector)item;
            }
            catch (Exception)
            {
                throw new SQLException("Invalidate compare operator");
            }
        }

        /// <summary>
        /// Reduces a vector to the single value a comparison needs. State -1 yields element 0
        /// whatever the length, and state 1 yields its element only when the vector has exactly
        /// one. State 0, an empty vector, or any other vector longer than one element throws. What
        /// remains, such as state 2 with one element, throws "Nested too deeply".
        /// </summary>
        private DataItem toDataItem()
        {
            if (this.getState() == 0 || this.vectorValue().Length < 1)
                throw new SQLException("Invalidate compare operand");
            if (this.getState() == -1)
                return this.vectorValue()[0];
            if (this.getState() == 1 && this.vectorValue().Length == 1)
                return this.vectorValue()[0];
            if (this.vectorValue().Length > 1)
                throw new SQLException("Invalidate compare operand");
            throw new SQLException("Nested too deeply");
        }

        // Compare operator
        public bool eq(MatheOperator item)
        {
            // Both sides are reduced to one DataItem, and the scalar comparison, with its null
            // rules, decides the result.
            return toDataItem().eq(convert(item).toDataItem());
        }

        public bool ne(MatheOperator item)
        {
            return toDataItem().ne(convert(item).toDataItem());
        }

        public bool lt(MatheOperator item)
        {
            return toDataItem().lt(convert(item).toDataItem());
        }

        public bool le(MatheOperator item)
        {
            return toDataItem().le(convert(item).toDataItem());
        }

        public bool gt(MatheOperator item)
        {
            return toDataItem().gt(convert(item).toDataItem());
        }

        public bool ge(MatheOperator item)
        {
            return toDataItem().ge(convert(item).toDataItem());
        }

        public bool like(MatheOperator pattern, MatheOperator escape, bool wantMatch)
        {
            throw new SQLException("like operator not implement");
        }

        // compare two DataVector
        public override bool Equals(Object obj)
        {
            // Compares element by element with eq, so the lengths must match. A NullItem on this
            // side makes the vectors unequal, because NullItem.eq answers false.
            DataVector vec = obj as DataVector;
            if (vec != null)
            {
                DataItem[] thisContent = vectorValue();
                DataItem[] thatContent = vec.vectorValue();
                if (thisContent.Length != thatContent.Length)
                    return false;
                for (int i = 0; i < thisContent.Length; i++)
                    if (!thisContent[i].eq(thatContent[i]))
                        return false;
                return true;
            }
            return false;
        }

        public override Int32 GetHashCode()
        {
            // The hash is the XOR of the element hashes, so order does not matter: [1, 2] and [2,
            // 1] hash alike, and an empty vector hashes to 0.
            Int32 hashCode = 0;
            DataItem[] thisContent = vectorValue();
            for (int i = 0; i < thisContent.Length; i++)
                hashCode ^= thisContent[i].GetHashCode();
            return hashCode;
        }
    }
}
