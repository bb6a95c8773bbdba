/*
 * Evaluates the select list of a parsed SQL SELECT against one Relation and builds a new Relation
 * of result columns. select strips the optional quantifier and picks ALL or DISTINCT mode.
 * selectList then handles a bare star or hands the items to selectItem, which evaluates each one
 * with the base walker's arith_expr while the overrides here supply column slices, literal
 * vectors, group IDs and aggregates. Before an item is evaluated, preprocessor either swaps in
 * group heads or, for an aggregate over an ungrouped relation, installs one group holding every
 * tuple; this changes the shared relation in place, so later items see it grouped.
 */
using Parser.Item;
using Parser.Relative;
using Parser.Util;
using Parser.Walker;
using Array = System.Array;

namespace Parser.Walker
{
    class SelectWalker : SqlWalker
    {
        /// <summary>
        /// Source relation read by every evaluation method and regrouped by preprocessor; it must
        /// be set through a constructor or setRelation before select runs.
        /// </summary>
        private Relation relation;

        public SelectWalker()
        {

        }

        public SelectWalker(Relation r)
        {
            this.relation = r;
        }

        public void setRelation(Relation r)
        {
            this.relation = r;
        }

        /// <summary>
        /// Splits an evaluated vector into one item array per group, each passed through
        /// Helper.distinct with the all flag. For state -1 or 0, or a null vector, it walks the
        /// relation's groups in order and takes the next grp.size() items through the running idx:
        /// groups of sizes 2 and 3 over a 5-item vector get items 0-1 and 2-4. State 1 becomes one
        /// group over the whole vector, and any other state yields an empty list.
        /// </summary>
        private List genGroups(DataVector m, bool all)
        {
            ArrayList grps = new ArrayList();
            if (m == null || m.getState() == -1 || m.getState() == 0)
            {
                Iterator enumer = relation.values();
                int idx = 0;
                while (enumer.hasNext())
                {
                    Group grp = (Group) enumer.next();
                    DataItem[] sel = new DataItem[grp.size()];
                    // With a null vector nothing is copied, so each slice holds grp.size() unset
                    // entries.
                    for (int i = 0; i < sel.Length && m != null; i++)
                    {
                        sel[i] = m.vectorValue()[idx++];
                    }
                    grps.add(Helper.distinct(all, sel));
                }
            }
            else if (m.getState() == 1)
            {
                grps.add(Helper.distinct(all, m.vectorValue()));
            }

            return grps;
        }

        /// <summary>
        /// State of an aggregate's result is one more than the input's state and never below 1, so
        /// state -1, state 0 or null give 1, and state 1 gives 2.
        /// </summary>
        private static int groupDepth(DataVector vec)
        {
            if (vec == null)
            {
                return 1;
            }
            int depth = vec.getState() + 1;
            if (depth <= 1)
            {
                return 1;
            }
            return depth;
        }


        /// <summary>
        /// Counts the items per slice after genGroups; with all false, duplicates are removed
        /// first, so a slice {a, a, b} counts 2. The result is always INT typed.
        /// </summary>
        protected override MatheOperator count(bool all, MatheOperator m)
        {
            DataVector vec = (DataVector)m;
            List slices = genGroups(vec, all);
            DataItem[] res = new DataItem[slices.size()];

            for (int i = 0; i < slices.size(); i++)
            {
                DataItem[] itms = (DataItem[]) slices.get(i);
                res[i] = new IntegerItem(itms.Length);
            }

            return new DataVector(res, groupDepth(vec), IItem_Fields.INT);
        }

        protected override MatheOperator sum(bool all, MatheOperator m)
        {
            DataVector vec = (DataVector)m;
            List slices = genGroups(vec, all);
            DataItem[] res = new DataItem[slices.size()];

            for (int i = 0; i < slices.size(); i++)
            {
                DataItem[] itms = (DataItem[])slices.get(i);
                // Helper.sum folds each slice, and the result vector keeps the input's item type.
                res[i] = Helper.sum(itms);
            }

            return new DataVector(res, groupDepth(vec), vec.getItemType());
        }

        protected override MatheOperator avg(bool all, MatheOperator m)
        {
            DataVector vec = (DataVector)m;
            List slices = genGroups(vec, all);
            DataItem[] res = new DataItem[slices.size()];

            for (int i = 0; i < slices.size(); i++)
            {
                DataItem[] itms = (DataItem[]) slices.get(i);
                // Average is the slice sum divided by its item count after optional
                // de-duplication: {2, 2, 4} gives 8/3 with all true and 6/2 = 3 with all false.
                res[i] = (DataItem) Helper.sum(itms).div(new IntegerItem(itms.Length));
            }

            return new DataVector(res, groupDepth(vec), vec.getItemType());
        }

        protected override MatheOperator min(bool all, MatheOperator m)
        {
            DataVector vec = (DataVector)m;
            // Passes false whatever all is; dropping duplicates never changes a minimum.
            List slices = genGroups(vec, false);
            DataItem[] res = new DataItem[slices.size()];

            for (int i = 0; i < slices.size(); i++)
            {
                DataItem[] itms = (DataItem[]) slices.get(i);
                res[i] = Helper.min(itms);
            }

            return new DataVector(res, groupDepth(vec), vec.getItemType());
        }

        protected override MatheOperator max(bool all, MatheOperator m)
        {
            DataVector vec = (DataVector)m;
            // Same as min: de-duplication cannot change a maximum.
            List slices = genGroups(vec, false);
            DataItem[] res = new DataItem[slices.size()];

            for (int i = 0; i < slices.size(); i++)
            {
                DataItem[] itms = (DataItem[])slices.get(i);
                res[i] = Helper.max(itms);
            }

            return new DataVector(res, groupDepth(vec), vec.getItemType());
        }

        /// <summary>
        /// Linear search of the group heads by exact name; throws SQLException if no head matches.
        /// </summary>
        private int groupIDType(string column)
        {
            Iterator enumer = relation.groupsHeads();
            while (enumer.hasNext())
            {
                GroupHead head = (GroupHead) enumer.next();
                if (head.getName().Equals(column))
                {
                    return head.getGroupType();
                }
            }

            throw new SQLException("Group ID not found");
        }

        /// <summary>
        /// Evaluates the group ID expression once per group in the relation's group order, giving a
        /// state-1 vector typed by the matching group head.
        /// </summary>
        protected override MatheOperator groupID(string gID)
        {
            Iterator enumer = relation.values();
            ArrayList res = new ArrayList();
            while (enumer.hasNext())
            {
                Group grp = (Group)enumer.next();
                DataItem id = grp.evalID(gID);
                res.add(id);
            }

            return new DataVector(toDataItems(res.toArray()), 1, groupIDType(gID));
        }

        protected override MatheOperator evaluate(string column)
        {
            // A grouped relation answers with a per-group slice of the column, an ungrouped one
            // with a per-tuple slice.
            if (relation.hasGroups())
            {
                return relation.getGroupSlice(column);
            }
            else
            {
                return relation.getTupleSlice(column);
            }
        }

        private static DataItem[] toDataItems(object[] objects)
        {
            DataItem[] newit = new DataItem[objects.Length];
            // Array.Copy casts each element, so every object must be a DataItem or the copy
            // throws.
            Array.Copy(objects, newit, objects.Length);
            return newit;
        }

        protected override MatheOperator makeInt(int i)
        {
            // Literals are broadcast as one copy per relation.length() entry with state -1, which
            // genGroups splits by group the same way as state 0.
            DataItem[] items = new DataItem[relation.length()];
            for (int j = 0; j < items.Length; j++)
            {
                items[j] = new IntegerItem(i);
            }

            return new DataVector(items, -1, IItem_Fields.INT);
        }

        protected override MatheOperator makeFloat(float f)
        {
            DataItem[] items = new DataItem[relation.length()];
            for (int j = 0; j < items.Length; j++)
            {
                items[j] = new FloatItem(f);
            }

            return new DataVector(items, -1, IItem_Fields.FLOAT);
        }

        protected override MatheOperator makeNull()
        {
            DataItem[] items = new DataItem[relation.length()];
            for (int j = 0; j < items.Length; j++)
            {
                items[j] = new NullItem();
            }

            return new DataVector(items, -1, IItem_Fields.NULL);
        }

        protected override MatheOperator makeString(string text, string delim)
        {
            DataItem[] items = new DataItem[relation.length()];
            for (int j = 0; j < items.Length; j++)
            {
                // A null delim selects the one-argument StringItem constructor.
                if (delim != null)
                {
                    items[j] = new StringItem(text, delim);
                }
                else
                {
                    items[j] = new StringItem(text);
                }
            }

            return new DataVector(items, -1, IItem_Fields.STRING);
        }

        private static string getTableName(antlr.collections.AST root)
        {
            // Finds the TABLE_COLUMN subtree under a wildcard node and reads the table name from
            // it.
            antlr.collections.AST sub = TreeTailor.getSubTree(root, TreeTailor_Fields.TABLE_COLUMN);
            return TreeTailor.getTableName(sub);
        }

        private Iterator getTableColumns(string table)
        {
            ArrayList cols = new ArrayList();
            for (int i = 0; i < relation.getMetaData().GetColumnCount(); i++)
            {
                string name = relation.getMetaData().getName(i);
                // Plain prefix test on the full column name, so table "t" picks up every column
                // whose name begins with "t".
                if (name.StartsWith(table))
                {
                    cols.add(name);
                }
            }

            return cols.iterator();
        }

        private DataVector evalColumn(string column)
        {
            // Builds a one-item select list from the column text and evaluates it like a written
            // item, so group head replacement and implicit grouping apply to expanded columns too.
            antlr.collections.AST itemTree = TreeTailor.createSelectItem(column + ",");
            preprocessor(itemTree);
            DataVector mo = (DataVector) arith_expr(itemTree.getFirstChild());
            mo.setName(column);
            mo.setID(itemTree);
            return mo;
        }

        private Relation selectItem(antlr.collections.AST root)
        {
            // The argument is fixed from hasGroups here; if preprocessor groups the relation while
            // a later item is handled, this list's setting stays as chosen.
            SliceList sliceList = new SliceList(relation.hasGroups() ? 1 : 0);
            for (antlr.collections.AST child = root.getFirstChild(); child != null; child = child.getNextSibling())
            {
                if (child.Type == TreeTailor_Fields.WILDCARD)
                {
                    // table.* expands into every matching column in metadata order, each evaluated
                    // and added as its own slice.
                    Iterator columns = getTableColumns(getTableName(child));
                    while (columns.hasNext())
                    {
                        string column = (string)columns.next();
                        DataVector mo = evalColumn(column);
                        sliceList.addSlice(mo);
                    }
                } else
                {
                    // preprocessor must run before arith_expr so group heads are substituted and
                    // aggregates have groups to split.
                    preprocessor(child);
                    DataVector slice = (DataVector) arith_expr(child.getFirstChild());
                    // The result column is named by the item node's text, and the node itself
                    // becomes the slice ID.
                    slice.setName(child.getText());
                    slice.setID(child);
                    sliceList.addSlice(slice);
                }

            }
            return sliceList.toRelation();
        }

        private static Relation distinct(Relation rel, bool all)
        {
            // Copies tuples into a new relation with the same metadata. With all false, only the
            // first occurrence of each tuple is kept, judged by the list's contains equality, and
            // the input order is preserved.
            Relation newRel = new Relation(rel.getMetaData());
            Iterator enumer = rel.values();
            if (all)
            {
                while (enumer.hasNext())
                {
                    newRel.addTuple((Tuple)enumer.next());
                }
            }
            else
            {
                List buffer = new LinkedList();
                while (enumer.hasNext())
                {
                    object tmp = enumer.next();
                    if (!buffer.contains(tmp))
                    {
                        buffer.add(tmp);
                    }
                }

                Iterator temp = buffer.iterator();
                while (temp.hasNext())
                {
                    newRel.addTuple((Tuple) temp.next());
                }
            }

            return newRel;
        }

        private Relation selectList(antlr.collections.AST tree, bool all)
        {
            if (tree.Type == ParserTokenTypes_Fields.STAR)
            {
                // Over a grouped relation each column is re-evaluated so values come out per
                // group; an ungrouped relation is passed on as it is.
                if (relation.hasGroups())
                {
                    SliceList sliceList = new SliceList(1);
                    MetaData meta = relation.getMetaData();
                    for (int i = 0; i < meta.GetColumnCount(); i++)
                    {
                        string column = meta.getName(i);
                        DataVector mo = evalColumn(column);
                        sliceList.addSlice(mo);
                    }

                    return distinct(sliceList.toRelation(), all);
                }
                else
                {
                    return distinct(relation, all);
                }
            }
            return distinct(selectItem(tree), all);
        }

        private static antlr.collections.AST createAST()
        {
            // Integer literal 1 used as the grouping key, so every tuple lands in the same group.
            antlr.collections.AST node = new antlr.CommonAST();
            node.setType(ParserTokenTypes_Fields.NUM_INT);
            node.setText("1");
            return node;
        }

        protected void preprocessor(antlr.collections.AST tree)
        {
            // With groups present, group head references inside the item tree are replaced.
            if (relation.hasGroups())
            {
                TreeTailor.replaceHeads(tree, relation.groupsHeads());
            }

            // An aggregate item over plain rows, such as COUNT, triggers implicit grouping: a
            // GroupList keyed on the constant 1 receives every tuple, forming one group, and
            // becomes the relation's groups, so all following items are evaluated as grouped.
            if (!relation.hasGroups() && TreeTailor.isAggregative(tree))
            {
                antlr.collections.AST one = createAST();
                GroupList newGroups = new GroupList();
                newGroups.addAST(one, IItem_Fields.INT);
                Iterator enumer = relation.values();
                while (enumer.hasNext())
                {
                    newGroups.insertTuple((Tuple)enumer.next());
                }

                relation.setGroups(newGroups);
            }
        }

        public Relation select(antlr.collections.AST tree)
        {
            tree = tree.getFirstChild(); // cut off SELECT_TOKEN
            antlr.collections.AST sub = tree;
            int type = tree.Type;
            // An optional ALL or DISTINCT node comes before the select list; only DISTINCT turns
            // off all, so a missing quantifier behaves as ALL.
            if (type == ParserTokenTypes_Fields.ALL || type == ParserTokenTypes_Fields.DISTINCT)
            {
                sub = tree.getNextSibling();
            }
            bool all = type != ParserTokenTypes_Fields.DISTINCT;

            // emit selected attributes
            return selectList(sub, all);
        }

    }
}
