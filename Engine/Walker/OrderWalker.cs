using System;
using System.Text;
using Parser.Relative;
using Parser.Item;
using Parser.Util;
using antlr.collections;
using Tuple = Parser.Relative.Tuple;

namespace Parser.Walker
{
    class OrderWalker : SelectWalker
    {

        private Relation result;

        private bool single;

        private struct SortData
        {
            public Tuple tup;
            public int index;
            public DataItem key;

            public override string ToString()
            {
                StringBuilder strb = new StringBuilder();
                strb.Append(tup).Append("  ");
                strb.Append(index).Append("  ");
                strb.Append(key);
                return strb.ToString();
            }
        }

        public OrderWalker()
        { }

        public OrderWalker(Relation rs)
            : base(rs)
        {
            result = rs;
            single = true;
        }

        public OrderWalker(Relation ro, Relation rs) : base(ro)
        {
            result = rs;
        }

        public void setRelation(Relation rs)
        {
            base.setRelation(rs);
            result = rs;
            single = true;
        }

        public void setRelation(Relation ro, Relation rs)
        {
            base.setRelation(ro);
            result = rs;
            single = false;
        }

        private void dumpVector(DataVector vec)
        {
            System.Console.WriteLine("DataVector: " + vec.getName());
            System.Console.WriteLine(vec.ToString());
        }

        protected override MatheOperator evaluate(string column)
        {
            try
            {
                return base.evaluate(column);
            }
            catch (Exception)
            {
                if (single)
                    throw new SQLException("Must be a SELECTed expression");
                else if (result.hasGroups())
                    return result.getGroupSlice(column);
                else
                    return result.getTupleSlice(column);
            }
        }

        private static bool needReplace(MetaData meta)
        {
            if (meta.GetColumnCount() > 0)
            {
                HeadInfo hi = meta.getHeadInfo(0);
                return (hi.getID() != null);
            }
            return false;
        }

        protected void preDistinct(AST tree)
        {
            MetaData meta = result.getMetaData();
            if (!needReplace(meta))
                return;
            Util.List ls = new LinkedList();
            for (int i = 0; i < meta.GetColumnCount(); i++)
                ls.add(meta.getHeadInfo(i));
            TreeTailor.replaceSelects(tree, ls.iterator());
        }

        private void checkDepth(DataVector vec)
        {
            try
            {
                int md = result.getMetaData().getColumnDepth(0);
                if (md == vec.getState())
                    return;
            }
            catch (Exception)
            { }
            throw new SQLException("Nested function error");
        }

        private static void insertDESC(SortData[] items, int i)
        {
            SortData et = items[i];
            int j = i;
            while ((j > 0) && et.key.gt(items[j-1].key))
            {
                items[j] = items[j-1];
                j--;
            }
            items[j] = et;
        }

        private static void insertASC(SortData[] items, int i)
        {
            SortData et = items[i];
            int j = i;
            while ((j > 0) && et.key.lt(items[j-1].key))
            {
                items[j] = items[j-1];
                j--;
            }
            items[j] = et;
        }

        private static void sort(SortData[] items, bool desc)
        {
            if (desc)
                for (int i = 1; i < items.Length; i++)
                    insertDESC(items, i);
            else
                for (int i = 1; i < items.Length; i++)
                    insertASC(items, i);
        }

        private static void assignKey(DataVector vec, SortData[] items)
        {
            DataItem[] keys = vec.vectorValue();
            for (int i = 0; i < items.Length; i++)
                items[i].key = keys[items[i].index];
        }

        private SortData[] initSorts()
        {
            SortData[] items = new SortData[result.length()];
            int i = 0;
            Iterator it = result.values();
            while (it.hasNext())
            {
                Tuple t = (Tuple)it.next();
                items[i].tup = t;
                items[i].index = i;
                i++;
            }
            return items;
        }

        private Relation getRelation(SortData[] items)
        {
            Relation r = new Relation(result.getMetaData());
            for (int i = 0; i < items.Length; i++)
                r.addTuple(items[i].tup);

            return r;
        }

        private static Util.ArrayList getOrderAST(AST tree)
        {
            Util.ArrayList ls = new Util.ArrayList();
            AST it = tree.getFirstChild();
            while (it != null)
            {
                ls.add(it);
                it = it.getNextSibling();
            }
            return ls;
        }

        private Relation orderbyExpr(AST tree)
        {
            preprocessor(tree);
            if (single)
                preDistinct(tree);
            SortData[] items = initSorts();
            Util.ArrayList ls = getOrderAST(tree);
            for (int k = ls.size() - 1; k >= 0; k--)
            {
                AST o = (AST)ls.get(k);
                bool desc = (o.Type == Walker.SqlTokenTypes_Fields.TT_DESC);
                DataVector vec = (DataVector)arith_expr(o.getFirstChild());
                checkDepth(vec);
                assignKey(vec, items);
                sort(items, desc);
            }
            return getRelation(items);
        }

        private Relation orderbyInt(AST tree)
        {
            SortData[] items = initSorts();
            Util.ArrayList ls = getOrderAST(tree);
            for (int k = ls.size() - 1; k >= 0; k--)
            {
                AST o = (AST)ls.get(k);
                bool desc = (o.Type == Walker.SqlTokenTypes_Fields.TT_DESC);
                int idx = int.Parse(o.getFirstChild().getText());
                DataVector vec = result.getTupleSlice(idx - 1);
                assignKey(vec, items);
                sort(items, desc);
            }
            return getRelation(items);
        }

        public Relation orderby(AST tree)
        {
            AST o = tree.getFirstChild();
            o = o.getFirstChild();
            if (o.Type == SqlTokenTypes_Fields.TT_NUM)
                return orderbyInt(tree);
            else
                return orderbyExpr(tree);
        }
    }
}
