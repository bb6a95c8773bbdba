using System;
using System.IO;
using Parser.Walker;
using Parser.Relative;
using Parser.Source;
using Source.Provider;
using Parser.Util;
using antlr.collections;

namespace Parser
{
    public class Engine
    {

        private DataSource source;

        private const int ORDER_NONE = -1;

        private const int ORDER_INT = 0;

        private const int ORDER_EXPR = 1;

        public Engine(int sourceID)
        {
            if (sourceID >= 0)
                this.source = new DefaultSource(sourceID);
            else if (sourceID == -1)
                this.source = new RealtimeSource();
            else
                throw new SQLException("no such data source", Parser.Relative.SQLException.NO_DATA_SOURCE);
        }

        public Engine(String xml)
        {
            this.source = new FileSource(xml);
        }

        private static Relation selectWalker(Relation r, AST root)
        {
            AST tree = TreeTailor.getSubTree(root, Walker.SqlTokenTypes_Fields.TT_SELECT_LIST);
            return r.select(tree);
        }

        private static Relation whereWalker(Relation r, AST tree)
        {
            AST where = TreeTailor.getSubTree(tree, Walker.SqlTokenTypes_Fields.TT_WHERE);
            if (where != null)
                return r.where(where);
            return r;
        }

        private static Relation groupWalker(Relation r, AST tree)
        {
            AST group = TreeTailor.getSubTree(tree, Walker.SqlTokenTypes_Fields.TT_GROUP);
            if (group != null)
                return r.groupby(group);
            return r;
        }

        private static Relation havingWalker(Relation r, AST tree)
        {
            AST having = TreeTailor.getSubTree(tree, Walker.SqlTokenTypes_Fields.TT_HAVING);
            if (having != null)
                return r.having(having);
            return r;
        }

        private static Relation fromWalker(DataSource source, AST tree)
        {
            AST from = TreeTailor.getSubTree(tree, Walker.SqlTokenTypes_Fields.TT_FROM);
            return Relation.from(source, from);
        }

        private static int getOrderType(AST tree)
        {
            AST order = TreeTailor.getSubTree(tree, Walker.SqlTokenTypes_Fields.TT_ORDER);
            try
            {
                AST obj = order.getFirstChild();
                if (obj.Type == Walker.SqlTokenTypes_Fields.TT_NUM)
                    return ORDER_INT;
            }
            catch (Exception)
            {
                return ORDER_NONE;
            }
            AST select = TreeTailor.getSubTree(tree, Walker.SqlTokenTypes_Fields.TT_SELECT_LIST);
            try
            {
                AST slist = select.getFirstChild();
                int type = slist.Type;
                return (type == Walker.SqlTokenTypes_Fields.TT_DISTINCT)
                        ? ORDER_INT : ORDER_EXPR;
            }
            catch (Exception)
            {
                return ORDER_NONE;
            }
        }

        private static Relation orderWalker(Relation original, Relation selected, AST tree)
        {
            AST order = TreeTailor.getSubTree(tree, Walker.SqlTokenTypes_Fields.TT_ORDER);
            if (order != null)
                switch (getOrderType(tree))
                {
                    case ORDER_INT:
                        return selected.orderby(order);
                    case ORDER_EXPR:
                        return selected.orderby(order, original);
                    default:
                        throw new SQLException("Unknow order by type");
                }
            return selected;
        }

        private static Relation execute(DataSource source, string sql)
        {
            try
            {
                TextReader input = new StringReader(sql);
                SqlLexer lexer = new SqlLexer(input);
                SqlParser parser = new SqlParser(lexer);
                parser.start_rule();
                AST tree = parser.getAST();
                Relation selected, relation = fromWalker(source, tree);
                relation = whereWalker(relation, tree);
                relation = groupWalker(relation, tree);
                relation = havingWalker(relation, tree);
                selected = selectWalker(relation, tree);
                relation = orderWalker(relation, selected, tree);
                return relation;
            }
            catch (SQLException)
            {
                throw;
            }
            catch (antlr.TokenStreamException tsex)
            {
                throw new SQLException(tsex.Message);
            }
            catch (antlr.RecognitionException rex)
            {
                throw new SQLException(rex.Message);
            }
            catch (Exception)
            {
                throw new SQLException();
            }
        }

        public IResultSet Query(string sql)
        {
            return execute(this.source, sql).getResultSet();
        }
    }
}
