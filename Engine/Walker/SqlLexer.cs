using System;
using System.Collections.Generic;
using System.IO;
using antlr;

namespace Parser.Walker
{
    /// <summary>
    /// Lexer of the SQL subset: turns a query into the tokens of SqlParserTokenTypes
    /// (keywords in any case; white space and -- or /* */ comments are skipped).
    /// </summary>
    internal class SqlLexer : TokenStream
    {
        private static readonly Dictionary<string, int> keywords = makeKeywords();

        private string text;

        private int pos;

        private int line = 1;

        private int col = 1;

        public SqlLexer(TextReader input)
        {
            text = input.ReadToEnd();
        }

        private static Dictionary<string, int> makeKeywords()
        {
            Dictionary<string, int> map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            map.Add("select", SqlParserTokenTypes.SELECT);
            map.Add("all", SqlParserTokenTypes.ALL);
            map.Add("distinct", SqlParserTokenTypes.DISTINCT);
            map.Add("where", SqlParserTokenTypes.WHERE);
            map.Add("order", SqlParserTokenTypes.ORDER);
            map.Add("by", SqlParserTokenTypes.BY);
            map.Add("asc", SqlParserTokenTypes.ASC);
            map.Add("desc", SqlParserTokenTypes.DESC);
            map.Add("group", SqlParserTokenTypes.GROUP);
            map.Add("having", SqlParserTokenTypes.HAVING);
            map.Add("or", SqlParserTokenTypes.OR);
            map.Add("and", SqlParserTokenTypes.AND);
            map.Add("not", SqlParserTokenTypes.NOT);
            map.Add("is", SqlParserTokenTypes.IS);
            map.Add("null", SqlParserTokenTypes.NULL);
            map.Add("like", SqlParserTokenTypes.LIKE);
            map.Add("escape", SqlParserTokenTypes.ESCAPE);
            map.Add("from", SqlParserTokenTypes.FROM);
            map.Add("count", SqlParserTokenTypes.COUNT);
            map.Add("avg", SqlParserTokenTypes.AVG);
            map.Add("max", SqlParserTokenTypes.MAX);
            map.Add("min", SqlParserTokenTypes.MIN);
            map.Add("sum", SqlParserTokenTypes.SUM);
            map.Add("as", SqlParserTokenTypes.AS);
            map.Add("any", SqlParserTokenTypes.ANY);
            map.Add("close", SqlParserTokenTypes.CLOSE);
            map.Add("column", SqlParserTokenTypes.COLUMN);
            return map;
        }

        // i-th character ahead (1 = current), '\0' past the end.
        private char LA(int i)
        {
            int p = pos + i - 1;
            return p < text.Length ? text[p] : '\0';
        }

        private bool atEnd()
        {
            return pos >= text.Length;
        }

        private void consume()
        {
            if (text[pos] == '\n')
            {
                line++;
                col = 1;
            }
            else
                col++;
            pos++;
        }

        private TokenStreamException error(string message)
        {
            return new TokenStreamException("line " + line + ":" + col + ": " + message);
        }

        public IToken nextToken()
        {
            skipBlanks();
            if (atEnd())
                return new CommonToken(SqlParserTokenTypes.EOF, "", line, col);
            int startLine = line, startCol = col, start = pos;
            int type = scan();
            return new CommonToken(type, text.Substring(start, pos - start), startLine, startCol);
        }

        private void skipBlanks()
        {
            while (!atEnd())
            {
                char c = LA(1);
                if (char.IsWhiteSpace(c))
                    consume();
                else if (c == '-' && LA(2) == '-')
                {
                    while (!atEnd() && LA(1) != '\n')
                        consume();
                }
                else if (c == '/' && LA(2) == '*')
                {
                    consume();
                    consume();
                    while (!(LA(1) == '*' && LA(2) == '/'))
                    {
                        if (atEnd())
                            throw error("unterminated comment");
                        consume();
                    }
                    consume();
                    consume();
                }
                else
                    return;
            }
        }

        private int scan()
        {
            char c = LA(1);
            if ((c == 'N' || c == 'n') && LA(2) == '\'')
            {
                consume();
                scanQuoted('\'', "unterminated string");
                return SqlParserTokenTypes.UNICODE_LITERAL;
            }
            if (char.IsLetter(c) || c == '_')
                return scanWord();
            if (isDigit(c) || (c == '.' && isDigit(LA(2))))
                return scanNumber();
            switch (c)
            {
                case '\'':
                    scanQuoted('\'', "unterminated string");
                    return SqlParserTokenTypes.ASCII_LITERAL;
                case '"':
                    scanQuoted('"', "unterminated quoted identifier");
                    return SqlParserTokenTypes.QUOTED_IDENTIFIER;
                case '[':
                    while (LA(1) != ']')
                    {
                        if (atEnd())
                            throw error("unterminated quoted identifier");
                        consume();
                    }
                    consume();
                    return SqlParserTokenTypes.QUOTED_IDENTIFIER;
                case '.':
                    consume();
                    if (LA(1) == '*')
                    {
                        consume();
                        return SqlParserTokenTypes.DOT_STAR;
                    }
                    return SqlParserTokenTypes.DOT;
                case '<':
                    consume();
                    if (LA(1) == '=')
                    {
                        consume();
                        return SqlParserTokenTypes.LE;
                    }
                    if (LA(1) == '>')
                    {
                        consume();
                        return SqlParserTokenTypes.NE;
                    }
                    return SqlParserTokenTypes.LI;
                case '>':
                    consume();
                    if (LA(1) == '=')
                    {
                        consume();
                        return SqlParserTokenTypes.GE;
                    }
                    return SqlParserTokenTypes.GT;
            }
            int type = singleCharType(c);
            if (type < 0)
                throw error("unexpected char: '" + c + "'");
            consume();
            return type;
        }

        private static int singleCharType(char c)
        {
            switch (c)
            {
                case ';': return SqlParserTokenTypes.SEMICOLON;
                case '(': return SqlParserTokenTypes.LPAREN;
                case ')': return SqlParserTokenTypes.RPAREN;
                case '*': return SqlParserTokenTypes.ASTERISK;
                case ',': return SqlParserTokenTypes.COMMA;
                case '=': return SqlParserTokenTypes.EQ;
                case '+': return SqlParserTokenTypes.PLUS;
                case '-': return SqlParserTokenTypes.MINUS;
                case '/': return SqlParserTokenTypes.DIVIDE;
                case ':': return SqlParserTokenTypes.COLON;
                default: return -1;
            }
        }

        // 'text' or "text": a doubled delimiter stands for one delimiter.
        private void scanQuoted(char delim, string unterminated)
        {
            consume();
            while (true)
            {
                if (atEnd())
                    throw error(unterminated);
                if (LA(1) == delim)
                {
                    consume();
                    if (LA(1) != delim)
                        return;
                }
                consume();
            }
        }

        private int scanWord()
        {
            int start = pos;
            while (char.IsLetterOrDigit(LA(1)) || LA(1) == '_' || LA(1) == '$' || LA(1) == '#')
                consume();
            int type;
            if (keywords.TryGetValue(text.Substring(start, pos - start), out type))
                return type;
            return SqlParserTokenTypes.NON_QUOTED_IDENTIFIER;
        }

        private static bool isDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        private static bool isHexDigit(char c)
        {
            return isDigit(c) || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }

        // INTEGER (12), REAL (1.5, .5, 1e3, 2.5E-2) or HEX_LITERAL (0x1F).
        private int scanNumber()
        {
            if (LA(1) == '0' && (LA(2) == 'x' || LA(2) == 'X') && isHexDigit(LA(3)))
            {
                consume();
                consume();
                while (isHexDigit(LA(1)))
                    consume();
                return SqlParserTokenTypes.HEX_LITERAL;
            }
            bool real = false;
            while (isDigit(LA(1)))
                consume();
            if (LA(1) == '.' && LA(2) != '*')
            {
                real = true;
                consume();
                while (isDigit(LA(1)))
                    consume();
            }
            if ((LA(1) == 'e' || LA(1) == 'E')
                && (isDigit(LA(2)) || ((LA(2) == '+' || LA(2) == '-') && isDigit(LA(3)))))
            {
                real = true;
                consume();
                if (LA(1) == '+' || LA(1) == '-')
                    consume();
                while (isDigit(LA(1)))
                    consume();
            }
            return real ? SqlParserTokenTypes.REAL : SqlParserTokenTypes.INTEGER;
        }
    }
}
