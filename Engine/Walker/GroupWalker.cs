using System;
using Parser.Relative;
using Parser.Item;
using Parser.Util;
using antlr.collections;
using Tuple = Parser.Relative.Tuple;

namespace Parser.Walker
{
    class GroupWalker : SqlWalker
    {

        private Group source;

        public GroupWalker()
        { }

        public GroupWalker(Group group)
        {
            source = group;
        }

        public void setGroup(Group group)
        {
            source = group;
        }

        protected override MatheOperator count(bool all, MatheOperator m)
        {
            if (m == null)
                return toVector(new IntegerItem(source.size()), 1);
            else
            {
                DataVector tVec = convert(m);
                DataItem[] items = Helper.distinct(all, tVec.vectorValue());
                return toVector(new IntegerItem(items.Length), groupDepth(tVec));
            }
        }

        private static DataVector convert(MatheOperator m)
        {
            try
            {
                return (DataVector)m;
            }
            catch (Exception)
            {
                throw new SQLException("Nested too deeply");
            }
        }

        private static DataVector toVector(DataItem item,int state)
        {
            DataItem[] items = new DataItem[1] { item };
            return new DataVector(items, state, item.getItemType());
        }

        private static int groupDepth(DataVector vec)
        {
            if (vec == null)
                return 1;
            int val = vec.getState() + 1;
            return (val > 1) ? val : 1;
        }

        protected override MatheOperator sum(bool all, MatheOperator m)
        {
            DataVector vec = convert(m);
            DataItem[] items = Helper.distinct(all, vec.vectorValue());
            return toVector(Helper.sum(items), groupDepth(vec));
        }

        protected override MatheOperator avg(bool all, MatheOperator m)
        {
            DataVector vec = convert(m);
            DataItem[] items = Helper.distinct(all, vec.vectorValue());
            DataItem sum = Helper.sum(items);
            sum = (DataItem)sum.div(new IntegerItem(items.Length));
            return toVector(sum, groupDepth(vec));
        }

        protected override MatheOperator min(bool all, MatheOperator m)
        {
            DataVector vec = convert(m);
            DataItem[] items = vec.vectorValue();
            return toVector(Helper.min(items), groupDepth(vec));
        }

        protected override MatheOperator max(bool all, MatheOperator m)
        {
            DataVector vec = convert(m);
            DataItem[] items = vec.vectorValue();
            return toVector(Helper.max(items), groupDepth(vec));
        }

        protected override MatheOperator evaluate(string column)
        {
            DataItem[] items = new DataItem[source.size()];
            int type = DataType.UNDEF;
            Iterator it = source.tuples();
            int i = 0;
            while (it.hasNext())
            {
                Tuple t = (Tuple)it.next();
                items[i++] = t.getValue(column);
                if (type == DataType.UNDEF)
                    type = t.getColumnType(column);
            }

            return new DataVector(items, 0, type);
        }

        protected override MatheOperator groupID(string gID)
        {
            return toVector(source.evalID(gID), 1);
        }

        protected override MatheOperator makeInt(int i)
        {
            DataItem[] items = new DataItem[source.size()];
            for (int k = 0; k < items.Length; k++)
                items[k] = new IntegerItem(i);
            return new DataVector(items, -1, DataItem_Fields.DataItem_TYPE_INT);
        }

        protected override MatheOperator makeFloat(float f)
        {
            DataItem[] items = new DataItem[source.size()];
            for (int k = 0; k < items.Length; k++)
                items[k] = new FloatItem(f);
            return new DataVector(items, -1, DataItem_Fields.DataItem_TYPE_FLOAT);
        }

        protected override MatheOperator makeNull()
        {
            DataItem[] items = new DataItem[source.size()];
            for (int k = 0; k < items.Length; k++)
                items[k] = new NullItem();
            return new DataVector(items, -1, DataItem_Fields.DataItem_TYPE_NULL);
        }

        protected override MatheOperator makeString(string text, string delim)
        {
            DataItem[] items = new DataItem[source.size()];
            for (int k = 0; k < items.Length; ++k)
            {
                if (delim != null)
                    items[k] = new StringItem(text, delim);
                else
                    items[k] = new StringItem(text);
            }
            return new DataVector(items, -1, DataItem_Fields.DataItem_TYPE_STRING);
        }

        private void preprocessor(AST tree)
        {
            TreeTailor.replaceHeads(tree, source.heads());
        }

        public bool having(AST tree)
        {
            preprocessor(tree);
            return logical_expr(tree.getFirstChild());
        }
    }
}
