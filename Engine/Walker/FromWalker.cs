using System;
using System.Collections;
using Parser.Relative;
using Parser.Util;
using antlr.collections;
using Parser.Source;

namespace Parser.Walker
{
    class FromWalker
    {

        private DataSource source;

        public FromWalker(DataSource ds)
        {
            source = ds;
        }

        private static void checkName(Hashtable map, string name)
        {
            if (map[name] != null)
                throw new SQLException("Ambiouse column name");
        }

        private static void putMap(Hashtable map, MetaData m)
        {
            for (int i = 0; i < m.GetColumnCount(); i++)
            {
                string name = m.getName(i); 
                checkName(map, name); 
                map.Add(m.getName(i), 
                            new HeadInfo(m.getName(i), m.GetColumnType(i), map.Count));
            }
        }

        private static MetaData crossMetaData(List relations)
        {
            Hashtable map = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            Iterator it = relations.iterator();
            while (it.hasNext())
            {
                MetaData m = ((Relation)(it.next())).getMetaData();
                putMap(map, m);
            }
            return new MetaData(map);
        }

        private Relation crossRelation(List relations)
        {
            MetaData meta = crossMetaData(relations);
            List list = new Parser.Util.ArrayList();
            Iterator it = relations.iterator();
            while (it.hasNext())
            {
                Relation r = (Relation)(it.next());
                list.add(r.getResultSet());
            }

            TupleList tlist = new TupleList(meta, list);
            return new Relation(tlist);
        }

        private Relation crossJoin(List tables)
        {
            List relations = new LinkedList();
            Iterator it = source.GetProviders(tables).iterator();
            while (it.hasNext())
            {
                Parser.Source.IProvider p = (Parser.Source.IProvider)it.next();
                Relation r = p.GetRelation();
                if (r != null)
                    relations.add(r);
            }
            return crossRelation(relations);
        }

        public Relation from(AST tree)
        {
            Util.List ls = new Parser.Util.ArrayList();
            tree = tree.getFirstChild();
            while (tree != null)
            {
                ls.add(TreeTailor.getTableName(tree));
                tree = tree.getNextSibling();
            }

            return crossJoin(ls);
        }
    }
}
