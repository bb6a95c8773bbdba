/*
 * Serves query results through IResultSet. Rows come from two sources: first a Cartesian product
 * of factor TupleLists, combined column-wise into wide tuples, then the tuples added directly. A
 * cursor is created at construction; Next moves it and stores the current row. Each getter reads a
 * column of that row and remembers the value so WasNull can report on it. getSlice goes the other
 * way, copying one column into a DataVector through a fresh iterator that leaves the Next cursor
 * untouched.
 */
using Parser.Item;
using Parser.Util;
using System;

namespace Parser.Relative
{
    internal class TupleList : IResultSet
    {
        private MetaData meta;

        /// <summary>
        /// Row iterator used by Next; Close sets it to null.
        /// </summary>
        private Iterator cursor = null;

        private Tuple current;

        /// <summary>
        /// The most recent value read by any getter, which WasNull reports on.
        /// </summary>
        private DataItem lastItem;

        private List tuples = new LinkedList();

        /// <summary>
        /// Lists whose cross product comes before the plain tuples; empty unless the second
        /// constructor supplies them.
        /// </summary>
        private List factors = new ArrayList();

        public TupleList(MetaData meta)
        {
            this.meta = meta;
            // The cursor, and through it the first row of each factor, are taken here at
            // construction.
            this.cursor = values();
        }

        public TupleList(MetaData meta, List factors)
        {
            this.meta = meta;
            this.factors = factors;
            this.cursor = values();
        }

        public void addTuple(Tuple tup)
        {
            this.tuples.add(tup);
        }

        public DataVector getSlice(String name)
        {
            int columnIndex = FindColumn(name);
            return getSlice(columnIndex);
        }

        public DataVector getSlice(int column)
        {
            // Sized by size(), which counts the whole cross product plus the plain tuples.
            DataItem[] values = new DataItem[this.size()];
            int no = 0;
            Iterator it = this.values();
            while (it.hasNext())
            {
                Tuple tup = (Tuple)it.next();
                DataItem value = tup.getValue(column);
                values[no++] = value;
            }
            int itemType = this.meta.GetColumnType(column);
            // The column's depth from the metadata becomes the vector's aggregate state.
            int state = this.meta.getColumnDepth(column);
            return new DataVector(values, state, itemType);
        }

        /// <summary>
        /// Walks the cross product like an odometer with factor 0 turning fastest, then the plain
        /// tuples. For factors A=[a1,a2] and B=[b1,b2] it yields (a1,b1), (a2,b1), (a1,b2),
        /// (a2,b2).
        /// </summary>
        internal class TupleItr : Iterator
		{
            // cursor elements
            private Tuple[] current ;
            private Iterator[] cursor;

            // cursor over a tuple list
            private Iterator tupleCursor;
            // Am I end ?
            private bool factorsLeft = false;

            private TupleList parent;

            public TupleItr(TupleList p)
			{
                this.parent = p;
			    tupleCursor = parent.tuples.iterator();
                this.initCorsor();
			}

            private void initCorsor()
            {
                // Loads the first row of each factor. An empty factor clears factorsLeft, which
                // makes the product empty; with no factors the flag stays false.
                cursor = new Iterator[parent.factors.size()];
                current = new Tuple[cursor.Length];
                int index = 0;
                Iterator itr = parent.factors.iterator();
                while(itr.hasNext())
                {
                    this.factorsLeft = true;
                    TupleList s = (TupleList)itr.next();
                    cursor[index] = s.values();
                    if (cursor[index].hasNext())
                        current[index] = (Tuple)cursor[index].next();
                    else
                    {
                        factorsLeft = false;
                        return;
                    }
                    index ++;
                }
            }

            private bool hasTuple()
            {
                return tupleCursor.hasNext();
            }

            public bool hasNext()
            {
                return factorsLeft || hasTuple();
            }

            private Tuple createTuple()
            {
                LinkedList rowvalue = new LinkedList();
                // get a combined row
                for (int i=0; i<this.parent.factors.size(); i++)
                {
                    TupleList pl = (TupleList)parent.factors.get(i);
                    Tuple ot = current[i];
                    // Column counts come from each factor's metadata, and the row concatenates the
                    // factors' columns in factor order.
                    int ncols = pl.GetMetaData().GetColumnCount();
                    for (int k = 0; k < ncols; k++)
                    {
                        if(ot != null)
                        {
                            rowvalue.add(ot.getValue(k));
                        }
                    }
                }
                return new Tuple(parent.meta, Helper.linkedToArray(rowvalue));
            }

            /// <summary>
            /// Advances factor 0. When a factor runs out, it restarts at its first row and the next
            /// factor advances, as a carry does. When the last factor runs out, the product is
            /// finished.
            /// </summary>
            private void stepForward()
            {
                for (int i = 0; i < current.Length; i ++)
                {
                    if (cursor[i].hasNext())
                    {
                        current[i] = (Tuple)cursor[i].next();
                        return;
                    }
                    else
                    {
                        if (i < current.Length - 1)
                        {
                            cursor[i] = ((TupleList)parent.factors.get(i)).values();
                            if (cursor[i].hasNext())
                            {
                                current[i] = (Tuple)cursor[i].next();
                            }
                            else
                            {
                                factorsLeft = false;
                            }
                        }
                        else
                        {
                            factorsLeft = false;
                        }
                    }
                }
            }

            private Object factorNext()
            {
                // The row is built before stepping, so the final combination is still returned
                // when stepForward ends the product.
                Tuple row = createTuple();
                stepForward();
                return row;
            }

            private Object tupleNext()
            {
                return tupleCursor.next();
            }

            public Object next()
            {
                // Any failure inside, not only running past the end, surfaces as
                // OverflowException.
                try
                {
                    if (factorsLeft)
                        return factorNext();
                    if (hasTuple())
                        return tupleNext();
                    throw new OverflowException();
                }
                catch (Exception)
                {
                    throw new OverflowException();
                }
            }

            public void remove()
			{
				throw new NotSupportedException();
			}
		}

        public Iterator values()
        {
            return new TupleItr(this);
        }

        public int size()
        {
            // The product of the factor sizes plus the plain tuples: factors of 2 and 3 rows with
            // 4 tuples give 6 + 4 = 10.
            int ret = 0;
            Iterator it = this.factors.iterator();
            while (it.hasNext())
            {
                TupleList list = (TupleList)it.next();
                if (ret == 0)
                    ret = list.size();
                else
                    ret *= list.size();
            }
            return ret + this.tuples.size();
        }

        public bool Next()
        {
            if (cursor.hasNext())
            {
                current = (Tuple)cursor.next();
                return true;
            }
            else
            {
                // At the end the result set closes itself by dropping the cursor.
                Close();
                return false;
            }
        }

        public void Close() 
        {
            cursor = null;
        }

        public bool WasNull()
        {
            return lastItem.isNull();
        }

        private void setLastItem(int columnIndex)
        {
            try
            {
                lastItem = current.getValue(columnIndex);
            }
            catch (System.NullReferenceException)
            {
                // current is null until Next has returned a row, so the null dereference is turned
                // into a usage error.
                throw new SQLException("ResultSet not init, use Next() first");
            }
        }

        public String GetString(int columnIndex)
        {
            setLastItem(columnIndex);
            // A NULL value reads as an empty string.
            return lastItem.ToString();
        }

        public int GetInt(int columnIndex)
        {
            setLastItem(columnIndex);
            // Only an IntegerItem is read. Anything else, FloatItem and NULL included, gives 0
            // with no conversion, so callers use WasNull to tell NULL from a real 0.
            if (lastItem is IntegerItem)
            {
                return ((IntegerItem)lastItem).intValue();
            }
            return 0;
        }

        public float GetFloat(int columnIndex)
        {
            setLastItem(columnIndex);
            // Works like GetInt: IntegerItem 3 read here gives 0, not 3.0.
            if (lastItem is FloatItem)
            {
                return ((FloatItem)lastItem).floatValue();
            }
            return 0;
        }

        public String GetString(String columnName)
        {
            int columnIndex = FindColumn(columnName);
            return GetString(columnIndex);
        }

        public int GetInt(String columnName)
        {
            int columnIndex = FindColumn(columnName);
            return GetInt(columnIndex);
        }

        public float GetFloat(String columnName)
        {
            int columnIndex = FindColumn(columnName);
            return GetFloat(columnIndex);
        }

        public IResultSetMetaData GetMetaData()
        {
            // The MetaData is handed out as is, not copied.
            return meta;
        }

        public object GetObject(int columnIndex)
        {
            setLastItem(columnIndex);
            return lastItem;
        }

        public object GetObject(String columnName)
        {
            int columnIndex = FindColumn(columnName);
            return GetObject(columnIndex);
        }

        public int FindColumn(String columnName)
        {
            return meta.getColumnIndex(columnName);
        }
    }
}
