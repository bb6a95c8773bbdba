/*
 * Assembles a relation from columns. Callers add DataVector slices, then toRelation checks that
 * their aggregate states fit together and builds row i from element i of every slice. Column
 * metadata is built from the slices' names, types, states and ids on first use and then cached.
 * Adding a slice clears the cache, so the next build includes it.
 */
using Parser.Item;
using Parser.Util;

namespace Parser.Relative
{
    class SliceList
    {
        private MetaData meta;
        /// <summary>
        /// Minimum aggregate depth; when it is above 0, any slice in state 0 is rejected.
        /// </summary>
        private int mindepth;

        public SliceList() : this(0)
        {
        }

        // col info and data
        private List slices = new LinkedList();

        public SliceList(int min)
        {
            this.mindepth = min;
        }

        public void addSlice(DataVector slice)
        {
            this.meta = null;
            this.slices.add(slice);
        }

        private Iterator tuples()
        {
            return new Itr(this);
        }

        private class Itr : Iterator
        {
            // no. of current working elem in slices
            private int cursor = 0;

            private SliceList parent;

            public Itr(SliceList p)
            {
                this.parent = p;
            }

            public bool hasNext()
            {
                // The row count comes from the first slice's length, and with no slices there are
                // no rows.
                if (parent.slices.size() == 0) return false;
                return cursor != ((DataVector)parent.slices.get(0)).length();
            }

            public object next()
            {
                try
                {
                    ArrayList row = new ArrayList(parent.slices.size());
                    Iterator itr = parent.slices.iterator();
                    while (itr.hasNext())
                    {
                        DataVector data = (DataVector)itr.next();
                        // A slice shorter than the first one runs out here, and the index error is
                        // rethrown as OverflowException.
                        row.add(data.vectorValue()[cursor]);
                    }
                    cursor += 1;
                    return new Tuple(parent.metaValue(), row);
                }
                catch (System.IndexOutOfRangeException)
                {
                    throw new System.OverflowException();
                }
            }

            public void remove()
            {
                throw new System.NotSupportedException("remove operator is not supported");
            }
        }

        /// <summary>
        /// Applies the merge rule of DataVector.resultState across all slices. Starting from the
        /// first slice's state, -1 adopts the other state, and differing non-negative states throw.
        /// For example, [-1, 1, 1] passes, [0, 1] throws "Not all group expression", and any state
        /// above 2 throws.
        /// </summary>
        private void checkSliceState()
        {
            // State of previous DataVector
            int state = -1;
            bool column = false;
            Iterator itr = this.slices.iterator();
            while (itr.hasNext())
            {
                DataVector v = (DataVector)itr.next();
                int st = v.getState();
                if (!column)
                {
                    column = true;
                    state = st;
                }
                if (st == 0 && this.mindepth > 0)
                    throw new SQLException("Not a GROUP BY expression");
                if (st > 2)
                    throw new SQLException("Nested too deeply");
                if (state != st)
                    if (state == -1 || st == -1)
                        state = state > st ? state : st;
                    else
                        throw new SQLException("Not all group expression");
            }
        }

        public Relation toRelation()
        {
            // Validation runs before any tuple is built, so a bad combination fails without
            // producing a partial relation.
            checkSliceState();
            Relation table = new Relation(this.metaValue());
            Iterator itr = this.tuples();
            while (itr.hasNext())
            {
                Tuple row = (Tuple)itr.next();
                table.addTuple(row);
            }
            return table;
        }

        private MetaData getMetaData()
        {
            // Columns are keyed by name regardless of case. A repeated name, including one that
            // differs only in case, makes Hashtable.Add throw ArgumentException.
            System.Collections.Hashtable colHash = 
                new System.Collections.Hashtable(System.Collections.CaseInsensitiveHashCodeProvider.Default, 
                System.Collections.CaseInsensitiveComparer.Default);
            int index = 0;
            Iterator itr = this.slices.iterator();
            while (itr.hasNext())
            {
                DataVector data = (DataVector)itr.next();
                // index++ records each column's position in slice order, which matches the order
                // of values in each tuple.
                colHash.Add(data.getName(),
                        new HeadInfo(data.getName(), data.getItemType(), index++, data.getState(), data.getID()));
            }
            return new MetaData(colHash);
        }

        private MetaData metaValue()
        {
            if (meta == null)
            {
                meta = this.getMetaData();
            }
            return meta;
        }
    }
}
