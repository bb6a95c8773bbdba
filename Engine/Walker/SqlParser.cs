/*
 * Parses one SELECT query from a token stream into a tree, using two tokens of lookahead. Each
 * rule method consumes its part of the grammar and leaves its subtree in returnAST. The calling
 * rule appends that subtree to its own sibling list, often wrapping the list under a synthetic
 * node such as SELECT_LIST or FROM_LIST. Where two tokens cannot settle an alternative, the parser
 * marks the input, raises inputState.guessing, test-parses a rule and rewinds; most tree additions
 * and every change to colname wait for guessing to be zero. The private colname string is shared
 * across rules and becomes the text of each SELECT_ELEMENT node.
 */
namespace Parser.Walker
{
	/// <summary>
	/// A recursive-descent parser over the antlr LLkParser base: LA(n) gives the type of the n-th
	/// upcoming token, LT(n) the token itself, and match consumes the current token or throws a
	/// RecognitionException. Every rule method follows one protocol: clear returnAST, borrow an
	/// ASTPair, build a local sibling list, store its root in returnAST, and return the pair to its
	/// pool. Callers read returnAST right after the call, so any new rule must set it before
	/// returning.
	/// </summary>
	internal class SqlParser : antlr.LLkParser
	{
		/// <summary>
		/// Token type numbers shared with the lexer and with any tree pass; each value is also the
		/// index of that token's entry in tokenNames_. Renumbering one constant breaks the
		/// tokenNames_ lookup and every switch below that tests LA(1) against it.
		/// </summary>
		public const int EOF = 1;
		public const int NULL_TREE_LOOKAHEAD = 3;
		/// <summary>
		/// Types 4 through 20 are not produced by the lexer in this parser; they serve as synthetic
		/// root nodes created through astFactory.create(type, text) to group children, for example
		/// SELECT_STATEMENT over a whole query or FROM_LIST over its tables.
		/// </summary>
		public const int SELECT_STATEMENT = 4;
		public const int SELECT_LIST = 5;
		public const int SELECT_ELEMENT = 6;
		public const int SELECT_EXPR = 7;
		public const int SELECT_ITEM = 8;
		public const int FROM_LIST = 9;
		public const int WHERE_CONDITION = 10;
		public const int SQL_IDENTIFIER = 11;
		public const int SQL_LITERAL = 12;
		public const int GROUP_FUNCTION = 13;
		public const int GROUP_CONDITION = 14;
		public const int GROUP_ELEMENT = 15;
		public const int ORDER_CONDITION = 16;
		public const int HAVING_CONDITION = 17;
		public const int TABLE_COLUMNS = 18;
		public const int DISPLAY_TABLE = 19;
		public const int DISPLAY_COLUMN = 20;
		public const int SEMICOLON = 21;
		public const int LPAREN = 22;
		public const int RPAREN = 23;
		public const int SELECT = 24;
		public const int ALL = 25;
		public const int DISTINCT = 26;
		public const int ASTERISK = 27;
		public const int COMMA = 28;
		public const int WHERE = 29;
		public const int ORDER = 30;
		public const int BY = 31;
		public const int INTEGER = 32;
		public const int ASC = 33;
		public const int DESC = 34;
		public const int GROUP = 35;
		public const int HAVING = 36;
		public const int OR = 37;
		public const int AND = 38;
		public const int NOT = 39;
		public const int EQ = 40;
		public const int NE = 41;
		public const int LI = 42;
		public const int GT = 43;
		public const int LE = 44;
		public const int GE = 45;
		public const int IS = 46;
		public const int NULL = 47;
		public const int LIKE = 48;
		public const int ESCAPE = 49;
		public const int PLUS = 50;
		public const int MINUS = 51;
		public const int DIVIDE = 52;
		public const int FROM = 53;
		public const int DOT_STAR = 54;
		public const int DOT = 55;
		public const int COUNT = 56;
		/// <summary>
		/// AVG, MAX, MIN and SUM are 57, 58, 59 and 60, a contiguous run. function() depends on
		/// this when it tests la1 &gt;= AVG &amp;&amp; la1 &lt;= SUM, so inserting a constant
		/// between them or renumbering them would change which tokens that branch accepts.
		/// </summary>
		public const int AVG = 57;
		public const int MAX = 58;
		public const int MIN = 59;
		public const int SUM = 60;
		public const int AS = 61;
		public const int UNICODE_LITERAL = 62;
		public const int ASCII_LITERAL = 63;
		public const int NON_QUOTED_IDENTIFIER = 64;
		public const int QUOTED_IDENTIFIER = 65;
		public const int REAL = 66;
		/// <summary>
		/// IS_NULL (71), IS_NOT_NULL (72), NOT_LIKE (73), UNARY_MINUS (74) and UNARY_PLUS (75) are
		/// never matched from input here; comparison_expression and unary_expression retype
		/// existing IS, LIKE, MINUS and PLUS nodes to these values so that a tree pass can tell the
		/// forms apart.
		/// </summary>
		public const int HEX_LITERAL = 67;
		public const int ANY = 68;
		public const int CLOSE = 69;
		public const int COLUMN = 70;
		public const int IS_NULL = 71;
		public const int IS_NOT_NULL = 72;
		public const int NOT_LIKE = 73;
		public const int UNARY_MINUS = 74;
		public const int UNARY_PLUS = 75;
		public const int COLON = 76;
		public const int WS = 77;
		public const int SINGLE_LINE_COMMENT = 78;
		public const int MULTI_LINE_COMMENT = 79;
		public const int LETTER = 80;
		public const int DIGIT = 81;
		public const int EXPONENT = 82;
		public const int NUMBER = 83;

		/// <summary>
		/// Running display text for the select item being parsed. select_item resets it to empty,
		/// then identifier, constant, string_literal, function and the operator rules append to it,
		/// column and atom_expression wrap it in parentheses, and unary_expression prepends signs.
		/// The finished value becomes the text of the SELECT_ELEMENT node. Writes happen only when
		/// guessing is zero, so test parses leave it untouched.
		/// </summary>
		private string colname = "";

		/// <summary>
		/// Called by each constructor that takes a lookahead depth. It installs the token names
		/// used when reporting errors and makes sure an AST factory exists and knows the highest
		/// node type.
		/// </summary>
		protected void initialize()
		{
			tokenNames = tokenNames_;
			initializeFactory();
		}

		/// <summary>
		/// Lets a caller choose the lookahead depth k; the public overloads always pass 2, the
		/// depth the LA(2) tests throughout the rules assume.
		/// </summary>
		protected SqlParser(antlr.TokenBuffer tokenBuf, int k) : base(tokenBuf, k)
		{
			initialize();
		}

		/// <summary>
		/// Reads tokens from an existing buffer with two tokens of lookahead.
		/// </summary>
		public SqlParser(antlr.TokenBuffer tokenBuf) : this(tokenBuf, 2)
		{
		}

		protected SqlParser(antlr.TokenStream lexer, int k) : base(lexer, k)
		{
			initialize();
		}

		/// <summary>
		/// Reads tokens straight from a lexer or any token stream with two tokens of lookahead.
		/// </summary>
		public SqlParser(antlr.TokenStream lexer) : this(lexer, 2)
		{
		}

		/// <summary>
		/// Shares input state with another parser object, so both read from the same token position
		/// and guessing level. This overload fixes k at 2 like the other public constructors.
		/// </summary>
		public SqlParser(antlr.ParserSharedInputState state) : base(state, 2)
		{
			initialize();
		}

		/// <summary>
		/// Top-level entry point: parses one statement and the end of input. Read the finished tree
		/// from returnAST afterwards, since the method returns nothing.
		/// </summary>
		public void start_rule()
		{
			returnAST = null;
			// ASTPair objects come from a pool; the matching PutInstance at the end of each rule
			// hands this one back. A rule that throws skips PutInstance and does not return its
			// pair.
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST start_rule_AST = null;

			statement();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			// The end-of-input token is given its own node and appended after the statement tree,
			// so the tree returned here carries an EOF node at its tail.
			antlr.collections.AST eof_AST = astFactory.create(LT(1));
			astFactory.addASTChild(currentAST, eof_AST);
			match(EOF);
			start_rule_AST = currentAST.root;

			returnAST = start_rule_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Parses one SELECT, any number of trailing semicolons and the end of input, then groups
		/// everything under a SELECT_STATEMENT node. For "SELECT ... FROM s.t;" the result is
		/// SELECT_STATEMENT with children SELECT_EXPR, FROM_LIST and an EOF node, followed by any
		/// clause nodes present. The semicolons add nothing to the tree.
		/// </summary>
		public void statement()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST statement_AST = null;

			select_statement();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			// Zero or more semicolons are accepted, so "q", "q;" and "q;;" all parse the same way.
			while (LA(1) == SEMICOLON)
			{
				match(SEMICOLON);
			}
			antlr.collections.AST eof_AST = astFactory.create(LT(1));
			astFactory.addASTChild(currentAST, eof_AST);
			match(EOF);
			if (inputState.guessing == 0)
			{
				statement_AST = currentAST.root;
				// Wraps the sibling list gathered so far (the query clauses and the EOF node) as
				// children of a new SELECT_STATEMENT node; make uses its first array element as
				// the root and the rest as children.
				statement_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(SELECT_STATEMENT, "select_statement"), statement_AST });
				currentAST.root = statement_AST;
				// After rebuilding the root, the child pointer has to move to the last child.
				// Without this, a later addASTChild would attach to the old sibling chain rather
				// than under the new root. The same block follows every wrapping step in this
				// class.
				if (statement_AST != null && statement_AST.getFirstChild() != null)
					currentAST.child = statement_AST.getFirstChild();
				else
					currentAST.child = statement_AST;
				currentAST.advanceChildToEnd();
			}
			statement_AST = currentAST.root;

			returnAST = statement_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Accepts a query specification or the same thing wrapped in any depth of parentheses,
		/// such as "((SELECT ...))". The parentheses are matched but produce no nodes, so the
		/// nested form yields the same tree as the bare query.
		/// </summary>
		public void select_statement()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST select_statement_AST = null;

			switch (LA(1))
			{
				// The parenthesised form recurses into this method and appends the inner result,
				// so each level of nesting passes the inner tree up unchanged.
				case LPAREN:
					match(LPAREN);
					select_statement();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					match(RPAREN);
					select_statement_AST = currentAST.root;
					break;
				case SELECT:
					query_specification();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					select_statement_AST = currentAST.root;
					break;
				default:
					// Anything other than "(" or SELECT cannot begin a query, so parsing stops
					// with an error naming the offending token.
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			returnAST = select_statement_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Enforces the clause order SELECT, FROM, optional WHERE, optional GROUP BY with optional
		/// HAVING, optional ORDER BY. Each clause subtree is appended as a sibling in that order.
		/// Each optional clause is decided by the current token: its keyword selects the clause,
		/// tokens that may legally follow skip it, and any other token throws.
		/// </summary>
		public void query_specification()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST query_specification_AST = null;

			select_clause();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			from_clause();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}

			// WHERE is optional. EOF, ";", ")", ORDER and GROUP mean it is absent; ")" appears in
			// this list because a query can close a parenthesised select_statement.
			switch (LA(1))
			{
				case WHERE:
					where_clause();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					break;
				case EOF:
				case SEMICOLON:
				case RPAREN:
				case ORDER:
				case GROUP:
					break;
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			// HAVING is only reachable inside the GROUP branch, so "... HAVING x" without GROUP BY
			// fails here with a NoViableAltException because HAVING is not among the accepted
			// tokens.
			switch (LA(1))
			{
				case GROUP:
					group_by_clause();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					// After GROUP BY, HAVING is optional; ORDER is accepted here because ORDER BY
					// may still follow.
					switch (LA(1))
					{
						case HAVING:
							having_clause();
							if (inputState.guessing == 0)
							{
								astFactory.addASTChild(currentAST, returnAST);
							}
							break;
						case EOF:
						case SEMICOLON:
						case RPAREN:
						case ORDER:
							break;
						default:
							throw new antlr.NoViableAltException(LT(1), getFilename());
					}
					break;
				case EOF:
				case SEMICOLON:
				case RPAREN:
				case ORDER:
					break;
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			// ORDER BY must be the last clause; after it only EOF, ";" or ")" may appear, and any
			// leftover clause keyword at this point throws.
			switch (LA(1))
			{
				case ORDER:
					order_by_clause();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					break;
				case EOF:
				case SEMICOLON:
				case RPAREN:
					break;
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			query_specification_AST = currentAST.root;

			returnAST = query_specification_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Consumes SELECT without keeping a node for it and passes up the SELECT_EXPR subtree
		/// unchanged.
		/// </summary>
		public void select_clause()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST select_clause_AST = null;

			match(SELECT);
			select_expr();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			select_clause_AST = currentAST.root;

			returnAST = select_clause_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Consumes FROM without a node; the table list arrives already wrapped as FROM_LIST.
		/// </summary>
		public void from_clause()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST from_clause_AST = null;

			match(FROM);
			from_list();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			from_clause_AST = currentAST.root;

			returnAST = from_clause_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Consumes WHERE without a node; search_condition supplies the WHERE_CONDITION wrapper.
		/// </summary>
		public void where_clause()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST where_clause_AST = null;

			match(WHERE);
			search_condition();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			where_clause_AST = currentAST.root;

			returnAST = where_clause_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Parses "GROUP BY e1, e2, ..." into a GROUP_CONDITION node whose children are the
		/// expression trees in source order. GROUP and BY are matched but leave no nodes.
		/// </summary>
		public void group_by_clause()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST group_by_clause_AST = null;

			match(GROUP);
			match(BY);
			arithmetic_expression();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			// Each comma introduces another grouping expression; the loop ends at the first token
			// that is not a comma, and query_specification then checks that token.
			while (LA(1) == COMMA)
			{
				match(COMMA);
				arithmetic_expression();
				if (inputState.guessing == 0)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
			}
			if (inputState.guessing == 0)
			{
				group_by_clause_AST = currentAST.root;
				// The expressions become children of a node of type GROUP_CONDITION with text
				// "group by".
				group_by_clause_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(GROUP_CONDITION, "group by"), group_by_clause_AST });
				currentAST.root = group_by_clause_AST;
				if (group_by_clause_AST != null && group_by_clause_AST.getFirstChild() != null)
					currentAST.child = group_by_clause_AST.getFirstChild();
				else
					currentAST.child = group_by_clause_AST;
				currentAST.advanceChildToEnd();
			}
			group_by_clause_AST = currentAST.root;

			returnAST = group_by_clause_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Parses "HAVING condition" into HAVING_CONDITION over the logical_expression tree. It
		/// calls logical_expression directly rather than search_condition, so no WHERE_CONDITION
		/// node appears inside it.
		/// </summary>
		public void having_clause()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST having_clause_AST = null;

			match(HAVING);
			logical_expression();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			if (inputState.guessing == 0)
			{
				having_clause_AST = currentAST.root;
				having_clause_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(HAVING_CONDITION, "having"), having_clause_AST });
				currentAST.root = having_clause_AST;
				if (having_clause_AST != null && having_clause_AST.getFirstChild() != null)
					currentAST.child = having_clause_AST.getFirstChild();
				else
					currentAST.child = having_clause_AST;
				currentAST.advanceChildToEnd();
			}
			having_clause_AST = currentAST.root;

			returnAST = having_clause_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Parses "ORDER BY s1, s2, ..." into ORDER_CONDITION; each child comes from sorted_define
		/// and is already wrapped in an ASC or DESC node.
		/// </summary>
		public void order_by_clause()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST order_by_clause_AST = null;

			match(ORDER);
			match(BY);
			sorted_define();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			// Additional sort keys follow commas; the loop stops at the first token that is not a
			// comma.
			while (LA(1) == COMMA)
			{
				match(COMMA);
				sorted_define();
				if (inputState.guessing == 0)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
			}
			if (inputState.guessing == 0)
			{
				order_by_clause_AST = currentAST.root;
				order_by_clause_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(ORDER_CONDITION, "order by"), order_by_clause_AST });
				currentAST.root = order_by_clause_AST;
				if (order_by_clause_AST != null && order_by_clause_AST.getFirstChild() != null)
					currentAST.child = order_by_clause_AST.getFirstChild();
				else
					currentAST.child = order_by_clause_AST;
				currentAST.advanceChildToEnd();
			}
			order_by_clause_AST = currentAST.root;

			returnAST = order_by_clause_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Builds SELECT_EXPR with an optional ALL or DISTINCT node followed by the select list.
		/// For "SELECT DISTINCT *" the children are the DISTINCT node and the "*" node; for "SELECT
		/// a.b.c" they are just the SELECT_LIST.
		/// </summary>
		public void select_expr()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST select_expr_AST = null;

			switch (LA(1))
			{
				// The quantifier keyword is kept as a node, unlike SELECT itself, so a tree pass
				// can see whether DISTINCT was written.
				case ALL:
				{
					antlr.collections.AST all_AST = astFactory.create(LT(1));
					astFactory.addASTChild(currentAST, all_AST);
					match(ALL);
					break;
				}
				case DISTINCT:
				{
					antlr.collections.AST distinct_AST = astFactory.create(LT(1));
					astFactory.addASTChild(currentAST, distinct_AST);
					match(DISTINCT);
					break;
				}
				// These are the tokens that can start a select list with no quantifier; nothing is
				// consumed here and select_list decides how to proceed.
				case LPAREN:
				case ASTERISK:
				case INTEGER:
				case NULL:
				case PLUS:
				case MINUS:
				case COUNT:
				case AVG:
				case MAX:
				case MIN:
				case SUM:
				case UNICODE_LITERAL:
				case ASCII_LITERAL:
				case NON_QUOTED_IDENTIFIER:
				case QUOTED_IDENTIFIER:
				case REAL:
				case HEX_LITERAL:
					break;
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			select_list();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			if (inputState.guessing == 0)
			{
				select_expr_AST = currentAST.root;
				select_expr_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(SELECT_EXPR, "select_expr"), select_expr_AST });
				currentAST.root = select_expr_AST;
				if (select_expr_AST != null && select_expr_AST.getFirstChild() != null)
					currentAST.child = select_expr_AST.getFirstChild();
				else
					currentAST.child = select_expr_AST;
				currentAST.advanceChildToEnd();
			}
			select_expr_AST = currentAST.root;

			returnAST = select_expr_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Returns either a bare "*" node or SELECT_LIST over one or more comma-separated select
		/// items. The bare star is not wrapped, so a tree pass sees ASTERISK directly under
		/// SELECT_EXPR.
		/// </summary>
		public void select_list()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST select_list_AST = null;

			switch (LA(1))
			{
				case ASTERISK:
				{
					antlr.collections.AST asterisk_AST = astFactory.create(LT(1));
					astFactory.addASTChild(currentAST, asterisk_AST);
					match(ASTERISK);
					if (inputState.guessing == 0)
					{
						// Records "*" as the display text; no SELECT_ELEMENT node is built on this
						// path.
						colname = "*";
					}
					select_list_AST = currentAST.root;
					break;
				}
				case LPAREN:
				case INTEGER:
				case NULL:
				case PLUS:
				case MINUS:
				case COUNT:
				case AVG:
				case MAX:
				case MIN:
				case SUM:
				case UNICODE_LITERAL:
				case ASCII_LITERAL:
				case NON_QUOTED_IDENTIFIER:
				case QUOTED_IDENTIFIER:
				case REAL:
				case HEX_LITERAL:
					// Each select_item call resets colname itself, so every item starts with empty
					// text regardless of what the previous item left behind.
					select_item();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					while (LA(1) == COMMA)
					{
						match(COMMA);
						select_item();
						if (inputState.guessing == 0)
						{
							astFactory.addASTChild(currentAST, returnAST);
						}
					}
					if (inputState.guessing == 0)
					{
						select_list_AST = currentAST.root;
						// The items become children of a SELECT_LIST node, in source order.
						select_list_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(SELECT_LIST, "select_list"), select_list_AST });
						currentAST.root = select_list_AST;
						if (select_list_AST != null && select_list_AST.getFirstChild() != null)
							currentAST.child = select_list_AST.getFirstChild();
						else
							currentAST.child = select_list_AST;
						currentAST.advanceChildToEnd();
					}
					select_list_AST = currentAST.root;
					break;
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			returnAST = select_list_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Picks among five forms by test-parsing them in a fixed order: "t.u.*", a column followed
		/// by an optional alias and then a comma, a column followed by an arithmetic operator, a
		/// bare column, and any arithmetic expression. The first form that parses wins, so order
		/// matters; moving the bare-column test ahead of the operator test would stop "a.b.c + 1"
		/// from being read as an expression. All forms except "t.u.*" are wrapped in
		/// SELECT_ELEMENT.
		/// </summary>
		public void select_item()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST select_item_AST = null;

			// Clears the display text before any part of this item appends to it; test parses
			// below do not write to colname, so it is still empty when the real parse starts.
			colname = "";

			// Only an identifier followed by a dot can begin the "x.y.*" form; the test parse then
			// has to reach DOT_STAR for this branch to be chosen.
			bool synPredTableColumns = false;
			if ((LA(1) == NON_QUOTED_IDENTIFIER || LA(1) == QUOTED_IDENTIFIER) && LA(2) == DOT)
			{
				// mark records the token position; raising guessing makes the rules parse without
				// tree additions or colname writes, and a RecognitionException inside the try
				// marks the form as not matching. rewind then returns to the mark, so the chosen
				// branch re-reads the same tokens.
				int marker = mark();
				synPredTableColumns = true;
				inputState.guessing++;
				try
				{
					table_columns();
				}
				catch (antlr.RecognitionException)
				{
					synPredTableColumns = false;
				}
				rewind(marker);
				inputState.guessing--;
			}

			// The "x.y.*" result is passed up as TABLE_COLUMNS on its own, without a
			// SELECT_ELEMENT wrapper.
			if (synPredTableColumns)
			{
				table_columns();
				if (inputState.guessing == 0)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
				select_item_AST = currentAST.root;
			}
			else if (tokenSet_0_.member(LA(1)) && tokenSet_1_.member(LA(2)))
			{
				// Tests "column [alias] ,". This form is chosen only when a comma follows, so the
				// last item of a list, which is followed by FROM, fails here and is picked up by
				// one of the later tests.
				bool synPredColumnComma = false;
				if ((LA(1) == LPAREN || LA(1) == NON_QUOTED_IDENTIFIER || LA(1) == QUOTED_IDENTIFIER) && tokenSet_2_.member(LA(2)))
				{
					int marker = mark();
					synPredColumnComma = true;
					inputState.guessing++;
					try
					{
						displayed_column();
						switch (LA(1))
						{
							case COMMA:
								break;
							case AS:
							case NON_QUOTED_IDENTIFIER:
							case QUOTED_IDENTIFIER:
								// An alias is tried when AS or an identifier follows the column; a
								// bare comma skips it, and any other token, such as an operator,
								// ends this test with a failure.
								@alias();
								break;
							default:
								throw new antlr.NoViableAltException(LT(1), getFilename());
						}
						// The trailing comma is part of the test only; the real parse below stops
						// before it so that select_list can consume it.
						match(COMMA);
					}
					catch (antlr.RecognitionException)
					{
						synPredColumnComma = false;
					}
					rewind(marker);
					inputState.guessing--;
				}

				if (synPredColumnComma)
				{
					// The real parse uses column, which also accepts parenthesised columns, while
					// the test above used displayed_column.
					column();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					// After a column, a comma or FROM ends the item, and AS or an identifier
					// starts an alias. The alias adds no node; it only replaces colname, so "a.b.c
					// AS n" gives a SELECT_ELEMENT with text "n".
					switch (LA(1))
					{
						case COMMA:
						case FROM:
							break;
						case AS:
						case NON_QUOTED_IDENTIFIER:
						case QUOTED_IDENTIFIER:
							@alias();
							if (inputState.guessing == 0)
							{
								astFactory.addASTChild(currentAST, returnAST);
							}
							break;
						default:
							throw new antlr.NoViableAltException(LT(1), getFilename());
					}
				}
				else
				{
					// Tests whether a three-part column is immediately followed by +, -, * or /.
					// For "a.b.c + 1" this succeeds and the item is parsed as a full arithmetic
					// expression, with colname ending as "a.b.c+1".
					bool synPredColumnOperator = false;
					if (tokenSet_0_.member(LA(1)) && tokenSet_1_.member(LA(2)))
					{
						int marker = mark();
						synPredColumnOperator = true;
						inputState.guessing++;
						try
						{
							displayed_column();
							arithmetic_operator();
						}
						catch (antlr.RecognitionException)
						{
							synPredColumnOperator = false;
						}
						rewind(marker);
						inputState.guessing--;
					}

					if (synPredColumnOperator)
					{
						arithmetic_expression();
						if (inputState.guessing == 0)
						{
							astFactory.addASTChild(currentAST, returnAST);
						}
						switch (LA(1))
						{
							case COMMA:
							case FROM:
								break;
							case AS:
							case NON_QUOTED_IDENTIFIER:
							case QUOTED_IDENTIFIER:
								@alias();
								if (inputState.guessing == 0)
								{
									astFactory.addASTChild(currentAST, returnAST);
								}
								break;
							default:
								throw new antlr.NoViableAltException(LT(1), getFilename());
						}
					}
					else
					{
						// Tests for a column standing alone, such as a final "a.b.c" before FROM,
						// or a parenthesised column.
						bool synPredColumn = false;
						if ((LA(1) == LPAREN || LA(1) == NON_QUOTED_IDENTIFIER || LA(1) == QUOTED_IDENTIFIER) && tokenSet_2_.member(LA(2)))
						{
							int marker = mark();
							synPredColumn = true;
							inputState.guessing++;
							try
							{
								column();
							}
							catch (antlr.RecognitionException)
							{
								synPredColumn = false;
							}
							rewind(marker);
							inputState.guessing--;
						}

						if (synPredColumn)
						{
							column();
							if (inputState.guessing == 0)
							{
								astFactory.addASTChild(currentAST, returnAST);
							}
							switch (LA(1))
							{
								case COMMA:
								case FROM:
									break;
								case AS:
								case NON_QUOTED_IDENTIFIER:
								case QUOTED_IDENTIFIER:
									@alias();
									if (inputState.guessing == 0)
									{
										astFactory.addASTChild(currentAST, returnAST);
									}
									break;
								default:
									throw new antlr.NoViableAltException(LT(1), getFilename());
							}
						}
						else
						{
							// The most general form: any arithmetic expression, such as a
							// constant, an aggregate call or a parenthesised sum, optionally
							// followed by an alias.
							bool synPredExpression = false;
							if (tokenSet_0_.member(LA(1)) && tokenSet_1_.member(LA(2)))
							{
								int marker = mark();
								synPredExpression = true;
								inputState.guessing++;
								try
								{
									arithmetic_expression();
								}
								catch (antlr.RecognitionException)
								{
									synPredExpression = false;
								}
								rewind(marker);
								inputState.guessing--;
							}

							if (synPredExpression)
							{
								arithmetic_expression();
								if (inputState.guessing == 0)
								{
									astFactory.addASTChild(currentAST, returnAST);
								}
								switch (LA(1))
								{
									case COMMA:
									case FROM:
										break;
									case AS:
									case NON_QUOTED_IDENTIFIER:
									case QUOTED_IDENTIFIER:
										@alias();
										if (inputState.guessing == 0)
										{
											astFactory.addASTChild(currentAST, returnAST);
										}
										break;
									default:
										throw new antlr.NoViableAltException(LT(1), getFilename());
								}
							}
							else
							{
								// None of the four test parses succeeded, so the item cannot be
								// parsed.
								throw new antlr.NoViableAltException(LT(1), getFilename());
							}
						}
					}
				}

				// The item subtree is wrapped under a SELECT_ELEMENT whose text is the accumulated
				// colname. For "count(*)" with no alias the node text is "count(*)"; with "AS
				// total" it is "total", because the alias cleared colname before appending its
				// identifier.
				if (inputState.guessing == 0)
				{
					select_item_AST = currentAST.root;
					select_item_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(SELECT_ELEMENT, colname), select_item_AST });
					currentAST.root = select_item_AST;
					if (select_item_AST != null && select_item_AST.getFirstChild() != null)
						currentAST.child = select_item_AST.getFirstChild();
					else
						currentAST.child = select_item_AST;
					currentAST.advanceChildToEnd();
				}
				select_item_AST = currentAST.root;
			}
			else
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			returnAST = select_item_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Parses "x.y.*" into TABLE_COLUMNS over the DISPLAY_TABLE for "x.y". The DOT_STAR token
		/// is matched but leaves no node.
		/// </summary>
		public void table_columns()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST table_columns_AST = null;

			displayed_table();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			match(DOT_STAR);
			if (inputState.guessing == 0)
			{
				table_columns_AST = currentAST.root;
				table_columns_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(TABLE_COLUMNS, "table_columns"), table_columns_AST });
				currentAST.root = table_columns_AST;
				if (table_columns_AST != null && table_columns_AST.getFirstChild() != null)
					currentAST.child = table_columns_AST.getFirstChild();
				else
					currentAST.child = table_columns_AST;
				currentAST.advanceChildToEnd();
			}
			table_columns_AST = currentAST.root;

			returnAST = table_columns_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Accepts exactly three identifiers joined by two dots, for example "a.b.c", and builds
		/// DISPLAY_COLUMN with five children: identifier, dot, identifier, dot, identifier. A one-
		/// or two-part name fails at the first or second DOT match.
		/// </summary>
		public void displayed_column()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST displayed_column_AST = null;

			identifier();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			// Both dot tokens are kept as nodes. This create call is not guarded by the guessing
			// level, so a node is built during test parses too, though no tree keeps it.
			antlr.collections.AST firstDot_AST = astFactory.create(LT(1));
			astFactory.addASTChild(currentAST, firstDot_AST);
			match(DOT);
			if (inputState.guessing == 0)
			{
				// Each dot is appended to colname between the identifier texts, which identifier
				// appends itself; "a.b.c" therefore accumulates as "a" then "a." then "a.b" and so
				// on up to "a.b.c".
				colname += ".";
			}
			identifier();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			antlr.collections.AST secondDot_AST = astFactory.create(LT(1));
			astFactory.addASTChild(currentAST, secondDot_AST);
			match(DOT);
			if (inputState.guessing == 0)
			{
				colname += ".";
			}
			identifier();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			if (inputState.guessing == 0)
			{
				displayed_column_AST = currentAST.root;
				displayed_column_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(DISPLAY_COLUMN, "displayed_column"), displayed_column_AST });
				currentAST.root = displayed_column_AST;
				if (displayed_column_AST != null && displayed_column_AST.getFirstChild() != null)
					currentAST.child = displayed_column_AST.getFirstChild();
				else
					currentAST.child = displayed_column_AST;
				currentAST.advanceChildToEnd();
			}
			displayed_column_AST = currentAST.root;

			returnAST = displayed_column_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Parses "[AS] name" and returns a null tree, so no alias node is added by the caller. Its
		/// only effect is on colname: the text is cleared and then set to the alias identifier.
		/// </summary>
		public void @alias()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST alias_AST = null;

			switch (LA(1))
			{
				case AS:
					match(AS);
					break;
				case NON_QUOTED_IDENTIFIER:
				case QUOTED_IDENTIFIER:
					break;
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			// Clearing colname here discards the text built from the column or expression, so the
			// alias alone becomes the element's display name.
			if (inputState.guessing == 0)
			{
				colname = "";
			}
			// identifier stores its node in returnAST, but that value is then overwritten with
			// alias_AST, which stays null.
			identifier();

			returnAST = alias_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Accepts a three-part column name, optionally inside any number of parentheses. The
		/// parentheses leave no nodes, so "((a.b.c))" and "a.b.c" give the same tree; only colname
		/// records them.
		/// </summary>
		public void column()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST column_AST = null;

			switch (LA(1))
			{
				case LPAREN:
					match(LPAREN);
					column();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					match(RPAREN);
					if (inputState.guessing == 0)
					{
						// Wraps the whole text gathered so far; for "(a.b.c)" colname goes from
						// "a.b.c" to "(a.b.c)", and each extra level adds another pair.
						colname = "(" + colname + ")";
					}
					break;
				case NON_QUOTED_IDENTIFIER:
				case QUOTED_IDENTIFIER:
					displayed_column();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					break;
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			column_AST = currentAST.root;

			returnAST = column_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Matches a single +, -, * or / as a leaf node. Within this class it is called from the
		/// select_item test parse that detects a column followed by an operator.
		/// </summary>
		public void arithmetic_operator()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST arithmetic_operator_AST = null;

			switch (LA(1))
			{
				case PLUS:
				{
					antlr.collections.AST plus_AST = astFactory.create(LT(1));
					astFactory.addASTChild(currentAST, plus_AST);
					match(PLUS);
					arithmetic_operator_AST = currentAST.root;
					break;
				}
				case MINUS:
				{
					antlr.collections.AST minus_AST = astFactory.create(LT(1));
					astFactory.addASTChild(currentAST, minus_AST);
					match(MINUS);
					arithmetic_operator_AST = currentAST.root;
					break;
				}
				case ASTERISK:
				{
					antlr.collections.AST asterisk_AST = astFactory.create(LT(1));
					astFactory.addASTChild(currentAST, asterisk_AST);
					match(ASTERISK);
					arithmetic_operator_AST = currentAST.root;
					break;
				}
				case DIVIDE:
				{
					antlr.collections.AST divide_AST = astFactory.create(LT(1));
					astFactory.addASTChild(currentAST, divide_AST);
					match(DIVIDE);
					arithmetic_operator_AST = currentAST.root;
					break;
				}
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			returnAST = arithmetic_operator_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// A pass-through layer over additive_expression, giving callers one entry point for
		/// arithmetic.
		/// </summary>
		public void arithmetic_expression()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST arithmetic_expression_AST = null;

			additive_expression();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			arithmetic_expression_AST = currentAST.root;

			returnAST = arithmetic_expression_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Wraps a boolean condition in a WHERE_CONDITION node; where_clause reaches it, and
		/// parenthesis_expression calls it inside a test parse.
		/// </summary>
		public void search_condition()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST search_condition_AST = null;

			logical_expression();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			if (inputState.guessing == 0)
			{
				search_condition_AST = currentAST.root;
				search_condition_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(WHERE_CONDITION, "where_condition"), search_condition_AST });
				currentAST.root = search_condition_AST;
				if (search_condition_AST != null && search_condition_AST.getFirstChild() != null)
					currentAST.child = search_condition_AST.getFirstChild();
				else
					currentAST.child = search_condition_AST;
				currentAST.advanceChildToEnd();
			}
			search_condition_AST = currentAST.root;

			returnAST = search_condition_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Parses one ORDER BY key and wraps it in a DESC node when DESC is written, otherwise in
		/// an ASC node, so a key with no direction such as "a.b.c" becomes ASC over "a.b.c". It
		/// first test-parses an arithmetic expression; only if that fails does it accept a bare
		/// integer, such as a column position.
		/// </summary>
		public void sorted_define()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST sorted_define_AST = null;
			antlr.IToken descToken = null;
			antlr.collections.AST desc_AST = null;

			bool synPredExpression = false;
			// The arithmetic form is tried first. Because constants are arithmetic expressions, an
			// integer key normally succeeds here too, and the integer branch below is reached only
			// when the expression test fails.
			if (tokenSet_0_.member(LA(1)) && tokenSet_3_.member(LA(2)))
			{
				int marker = mark();
				synPredExpression = true;
				inputState.guessing++;
				try
				{
					arithmetic_expression();
				}
				catch (antlr.RecognitionException)
				{
					synPredExpression = false;
				}
				rewind(marker);
				inputState.guessing--;
			}

			if (synPredExpression)
			{
				arithmetic_expression();
				if (inputState.guessing == 0)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
			}
			else
			{
				bool synPredInteger = false;
				// Fallback for a lone integer; it is taken only if the test match of INTEGER
				// succeeds, otherwise no form fits and an exception is thrown.
				if (LA(1) == INTEGER && tokenSet_4_.member(LA(2)))
				{
					int marker = mark();
					synPredInteger = true;
					inputState.guessing++;
					try
					{
						match(INTEGER);
					}
					catch (antlr.RecognitionException)
					{
						synPredInteger = false;
					}
					rewind(marker);
					inputState.guessing--;
				}
				if (synPredInteger)
				{
					antlr.collections.AST integer_AST = astFactory.create(LT(1));
					astFactory.addASTChild(currentAST, integer_AST);
					match(INTEGER);
				}
				else
				{
					throw new antlr.NoViableAltException(LT(1), getFilename());
				}
			}

			// ASC and DESC are kept as child nodes when written. EOF, ";", ")" and "," mean no
			// direction was given.
			switch (LA(1))
			{
				case ASC:
				{
					antlr.collections.AST asc_AST = astFactory.create(LT(1));
					astFactory.addASTChild(currentAST, asc_AST);
					match(ASC);
					break;
				}
				// Capturing the DESC token is what selects the DESC wrapper below; ASC needs no
				// flag because ASC is the default.
				case DESC:
					descToken = LT(1);
					desc_AST = astFactory.create(descToken);
					astFactory.addASTChild(currentAST, desc_AST);
					match(DESC);
					break;
				case EOF:
				case SEMICOLON:
				case RPAREN:
				case COMMA:
					break;
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			// The wrapper node is created fresh with type DESC or ASC. With "x DESC" the result is
			// DESC whose children are x and the original DESC token node.
			if (inputState.guessing == 0)
			{
				sorted_define_AST = currentAST.root;
				if (descToken != null)
					sorted_define_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(DESC, "desc"), sorted_define_AST });
				else
					sorted_define_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(ASC, "asc"), sorted_define_AST });
				currentAST.root = sorted_define_AST;
				if (sorted_define_AST != null && sorted_define_AST.getFirstChild() != null)
					currentAST.child = sorted_define_AST.getFirstChild();
				else
					currentAST.child = sorted_define_AST;
				currentAST.advanceChildToEnd();
			}
			sorted_define_AST = currentAST.root;

			returnAST = sorted_define_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// A pass-through layer over logical_or_expression, used by the HAVING clause,
		/// search_condition and parenthesised conditions.
		/// </summary>
		public void logical_expression()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST logical_expression_AST = null;

			logical_or_expression();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			logical_expression_AST = currentAST.root;

			returnAST = logical_expression_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Builds a left-nested tree of OR nodes over AND-level operands, so AND binds tighter than
		/// OR. For "p OR q OR r" the tree is OR(OR(p, q), r).
		/// </summary>
		public void logical_or_expression()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST logical_or_expression_AST = null;

			logical_and_expression();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			while (LA(1) == OR)
			{
				antlr.collections.AST or_AST = astFactory.create(LT(1));
				// makeASTRoot puts the OR node above everything gathered so far; the next operand
				// then becomes its second child. Repeating this per OR is what nests the tree to
				// the left.
				astFactory.makeASTRoot(currentAST, or_AST);
				match(OR);
				logical_and_expression();
				if (inputState.guessing == 0)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
			}
			logical_or_expression_AST = currentAST.root;

			returnAST = logical_or_expression_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Builds left-nested AND nodes over negated_expression operands in the same way, so "p AND
		/// q OR r" parses as OR(AND(p, q), r).
		/// </summary>
		public void logical_and_expression()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST logical_and_expression_AST = null;

			negated_expression();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			while (LA(1) == AND)
			{
				antlr.collections.AST and_AST = astFactory.create(LT(1));
				astFactory.makeASTRoot(currentAST, and_AST);
				match(AND);
				negated_expression();
				if (inputState.guessing == 0)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
			}
			logical_and_expression_AST = currentAST.root;

			returnAST = logical_and_expression_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Handles any number of leading NOT keywords by recursion, each becoming a root over the
		/// rest; "NOT NOT p" yields NOT(NOT(p)). Without NOT it defers to parenthesis_expression.
		/// </summary>
		public void negated_expression()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST negated_expression_AST = null;

			switch (LA(1))
			{
				case NOT:
				{
					antlr.collections.AST not_AST = astFactory.create(LT(1));
					// NOT is made the root before its operand is parsed, so the operand's tree
					// becomes its only child.
					astFactory.makeASTRoot(currentAST, not_AST);
					match(NOT);
					negated_expression();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					negated_expression_AST = currentAST.root;
					break;
				}
				case LPAREN:
				case INTEGER:
				case NULL:
				case PLUS:
				case MINUS:
				case COUNT:
				case AVG:
				case MAX:
				case MIN:
				case SUM:
				case UNICODE_LITERAL:
				case ASCII_LITERAL:
				case NON_QUOTED_IDENTIFIER:
				case QUOTED_IDENTIFIER:
				case REAL:
				case HEX_LITERAL:
					parenthesis_expression();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					negated_expression_AST = currentAST.root;
					break;
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			returnAST = negated_expression_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Tells a parenthesised condition such as "(a.b.c &gt; 1 OR x = 2)" apart from a
		/// comparison that merely starts with a parenthesis, such as "(x + 1) &gt; 2". It
		/// test-parses "( condition )" first; if that fails it parses a comparison, whose
		/// arithmetic may include the parentheses.
		/// </summary>
		public void parenthesis_expression()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST parenthesis_expression_AST = null;

			bool synPredCondition = false;
			// The test uses search_condition, but while guessing that rule skips its
			// WHERE_CONDITION wrapping and parses the same tokens as logical_expression, which is
			// what the real parse below calls.
			if (LA(1) == LPAREN && tokenSet_5_.member(LA(2)))
			{
				int marker = mark();
				synPredCondition = true;
				inputState.guessing++;
				try
				{
					match(LPAREN);
					search_condition();
					match(RPAREN);
				}
				catch (antlr.RecognitionException)
				{
					synPredCondition = false;
				}
				rewind(marker);
				inputState.guessing--;
			}

			if (synPredCondition)
			{
				// The parentheses leave no nodes; the inner condition's tree is returned directly,
				// so grouping is expressed by tree shape alone.
				match(LPAREN);
				logical_expression();
				if (inputState.guessing == 0)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
				match(RPAREN);
				parenthesis_expression_AST = currentAST.root;
			}
			else if (tokenSet_0_.member(LA(1)) && tokenSet_6_.member(LA(2)))
			{
				// The lookahead sets must both admit LA(1) and LA(2) here; otherwise no
				// alternative fits and an exception follows.
				comparison_expression();
				if (inputState.guessing == 0)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
				parenthesis_expression_AST = currentAST.root;
			}
			else
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			returnAST = parenthesis_expression_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Parses an arithmetic left side and then exactly one of: a comparison operator with a
		/// right side, IS [NOT] NULL, or [NOT] LIKE pattern [ESCAPE literal]. In each case the
		/// operator node becomes the root with the left side as its first child. A bare expression
		/// without an operator throws, so every condition operand must be a comparison.
		/// </summary>
		public void comparison_expression()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST comparison_expression_AST = null;
			antlr.IToken isToken = null;
			antlr.collections.AST is_AST = null;
			antlr.IToken isNotToken = null;
			antlr.collections.AST isNot_AST = null;
			antlr.IToken likeNotToken = null;
			antlr.IToken likeToken = null;
			antlr.collections.AST like_AST = null;

			arithmetic_expression();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}

			// The outer switch groups the six binary comparisons; the inner switch then makes the
			// specific token the root, so "a.b.c >= 5" gives GE(a.b.c, 5).
			switch (LA(1))
			{
				case EQ:
				case NE:
				case LI:
				case GT:
				case LE:
				case GE:
				{
					switch (LA(1))
					{
						case EQ:
						{
							antlr.collections.AST eq_AST = astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, eq_AST);
							match(EQ);
							break;
						}
						case NE:
						{
							antlr.collections.AST ne_AST = astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, ne_AST);
							match(NE);
							break;
						}
						case LI:
						{
							antlr.collections.AST li_AST = astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, li_AST);
							match(LI);
							break;
						}
						case GT:
						{
							antlr.collections.AST gt_AST = astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, gt_AST);
							match(GT);
							break;
						}
						case LE:
						{
							antlr.collections.AST le_AST = astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, le_AST);
							match(LE);
							break;
						}
						case GE:
						{
							antlr.collections.AST ge_AST = astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, ge_AST);
							match(GE);
							break;
						}
						default:
							throw new antlr.NoViableAltException(LT(1), getFilename());
					}
					arithmetic_expression();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					break;
				}
				// For "x IS NOT NULL" the tree is IS_NOT_NULL(x, NOT, NULL), the NOT node kept as
				// a child; for "x IS NULL" it is IS_NULL(x, NULL).
				case IS:
				{
					isToken = LT(1);
					is_AST = astFactory.create(isToken);
					astFactory.makeASTRoot(currentAST, is_AST);
					match(IS);
					switch (LA(1))
					{
						case NOT:
							isNotToken = LT(1);
							isNot_AST = astFactory.create(isNotToken);
							astFactory.addASTChild(currentAST, isNot_AST);
							match(NOT);
							break;
						case NULL:
							break;
						default:
							throw new antlr.NoViableAltException(LT(1), getFilename());
					}
					antlr.collections.AST null_AST = astFactory.create(LT(1));
					astFactory.addASTChild(currentAST, null_AST);
					match(NULL);
					if (inputState.guessing == 0)
					{
						// The IS node is retyped rather than replaced, so it keeps the position of
						// the IS token while carrying a type and text that reflect whether NOT was
						// present.
						is_AST.setType(isNotToken == null ? IS_NULL : IS_NOT_NULL);
						is_AST.setText(isNotToken == null ? "is null" : "is not null");
					}
					break;
				}
				// NOT reaches this case only when it follows an expression, as in "x NOT LIKE p";
				// a leading NOT was already handled by negated_expression.
				case NOT:
				case LIKE:
				{
					switch (LA(1))
					{
						case NOT:
							likeNotToken = LT(1);
							// Here NOT is consumed without a node; the negation survives only
							// through the NOT_LIKE retype below.
							match(NOT);
							break;
						case LIKE:
							break;
						default:
							throw new antlr.NoViableAltException(LT(1), getFilename());
					}
					likeToken = LT(1);
					like_AST = astFactory.create(likeToken);
					astFactory.makeASTRoot(currentAST, like_AST);
					match(LIKE);
					if (inputState.guessing == 0)
					{
						// The LIKE node becomes LIKE with text "like" or NOT_LIKE with text "not
						// like"; its children are the left side and the pattern expression, plus
						// ESCAPE and the literal when present.
						like_AST.setType(likeNotToken == null ? LIKE : NOT_LIKE);
						like_AST.setText(likeNotToken == null ? "like" : "not like");
					}
					arithmetic_expression();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					// These are the tokens that may follow a LIKE pattern; any other token, apart
					// from ESCAPE, throws. ESCAPE must be followed by a string literal, and both
					// are appended as children after the pattern.
					switch (LA(1))
					{
						case EOF:
						case SEMICOLON:
						case RPAREN:
						case ORDER:
						case GROUP:
						case OR:
						case AND:
							break;
						case ESCAPE:
						{
							antlr.collections.AST escape_AST = astFactory.create(LT(1));
							astFactory.addASTChild(currentAST, escape_AST);
							match(ESCAPE);
							string_literal();
							if (inputState.guessing == 0)
							{
								astFactory.addASTChild(currentAST, returnAST);
							}
							break;
						}
						default:
							throw new antlr.NoViableAltException(LT(1), getFilename());
					}
					break;
				}
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}
			comparison_expression_AST = currentAST.root;

			returnAST = comparison_expression_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Accepts either string literal token type as a leaf node and appends its text, as the
		/// lexer produced it, to colname.
		/// </summary>
		public void string_literal()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST string_literal_AST = null;

			switch (LA(1))
			{
				case UNICODE_LITERAL:
				{
					antlr.IToken unicodeToken = LT(1);
					antlr.collections.AST unicode_AST = astFactory.create(unicodeToken);
					astFactory.addASTChild(currentAST, unicode_AST);
					match(UNICODE_LITERAL);
					if (inputState.guessing == 0)
					{
						colname += unicodeToken.getText();
					}
					string_literal_AST = currentAST.root;
					break;
				}
				case ASCII_LITERAL:
				{
					antlr.IToken asciiToken = LT(1);
					antlr.collections.AST ascii_AST = astFactory.create(asciiToken);
					astFactory.addASTChild(currentAST, ascii_AST);
					match(ASCII_LITERAL);
					if (inputState.guessing == 0)
					{
						colname += asciiToken.getText();
					}
					string_literal_AST = currentAST.root;
					break;
				}
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			returnAST = string_literal_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Builds left-nested + and - nodes over multiplicative operands and appends each operator
		/// sign to colname. For "a - b + c" the tree is PLUS(MINUS(a, b), c) and colname grows as
		/// "a", "a-", "a-b", "a-b+", "a-b+c".
		/// </summary>
		public void additive_expression()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST additive_expression_AST = null;

			multiply_expression();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			// The loop runs while the current token is + or -. The inner switch default cannot be
			// reached from this loop, since the condition already admits only those two.
			while (LA(1) == PLUS || LA(1) == MINUS)
			{
				switch (LA(1))
				{
					case PLUS:
					{
						antlr.collections.AST plus_AST = astFactory.create(LT(1));
						astFactory.makeASTRoot(currentAST, plus_AST);
						match(PLUS);
						if (inputState.guessing == 0)
						{
							colname += "+";
						}
						break;
					}
					case MINUS:
					{
						antlr.collections.AST minus_AST = astFactory.create(LT(1));
						astFactory.makeASTRoot(currentAST, minus_AST);
						match(MINUS);
						if (inputState.guessing == 0)
						{
							colname += "-";
						}
						break;
					}
					default:
						throw new antlr.NoViableAltException(LT(1), getFilename());
				}
				multiply_expression();
				if (inputState.guessing == 0)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
			}
			additive_expression_AST = currentAST.root;

			returnAST = additive_expression_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Same shape as additive_expression one level down, so * and / bind tighter: "a + b * c"
		/// gives PLUS(a, ASTERISK(b, c)). Each operator sign is appended to colname.
		/// </summary>
		public void multiply_expression()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST multiply_expression_AST = null;

			unary_expression();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			while (LA(1) == ASTERISK || LA(1) == DIVIDE)
			{
				switch (LA(1))
				{
					case ASTERISK:
					{
						antlr.collections.AST asterisk_AST = astFactory.create(LT(1));
						astFactory.makeASTRoot(currentAST, asterisk_AST);
						match(ASTERISK);
						if (inputState.guessing == 0)
						{
							colname += "*";
						}
						break;
					}
					case DIVIDE:
					{
						antlr.collections.AST divide_AST = astFactory.create(LT(1));
						astFactory.makeASTRoot(currentAST, divide_AST);
						match(DIVIDE);
						if (inputState.guessing == 0)
						{
							colname += "/";
						}
						break;
					}
					default:
						throw new antlr.NoViableAltException(LT(1), getFilename());
				}
				unary_expression();
				if (inputState.guessing == 0)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
			}
			multiply_expression_AST = currentAST.root;

			returnAST = multiply_expression_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Handles leading signs by recursion: each + or - becomes a root retyped to UNARY_PLUS or
		/// UNARY_MINUS over the rest, so "- -x" yields UNARY_MINUS(UNARY_MINUS(x)). Otherwise it
		/// defers to atom_expression.
		/// </summary>
		public void unary_expression()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST unary_expression_AST = null;

			switch (LA(1))
			{
				case MINUS:
				{
					antlr.collections.AST minus_AST = astFactory.create(LT(1));
					astFactory.makeASTRoot(currentAST, minus_AST);
					match(MINUS);
					if (inputState.guessing == 0)
					{
						// Retyping separates a sign from the binary MINUS node of the same token,
						// which additive_expression builds with two children.
						minus_AST.setType(UNARY_MINUS);
					}
					if (inputState.guessing == 0)
					{
						// The sign is put in front of all text gathered so far for this item, not
						// just the operand; for a leading "-5" the text becomes "-5".
						colname = "-" + colname;
					}
					unary_expression();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					unary_expression_AST = currentAST.root;
					break;
				}
				case PLUS:
				{
					antlr.collections.AST plus_AST = astFactory.create(LT(1));
					astFactory.makeASTRoot(currentAST, plus_AST);
					match(PLUS);
					if (inputState.guessing == 0)
					{
						plus_AST.setType(UNARY_PLUS);
					}
					if (inputState.guessing == 0)
					{
						colname = "+" + colname;
					}
					unary_expression();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					unary_expression_AST = currentAST.root;
					break;
				}
				case LPAREN:
				case INTEGER:
				case NULL:
				case COUNT:
				case AVG:
				case MAX:
				case MIN:
				case SUM:
				case UNICODE_LITERAL:
				case ASCII_LITERAL:
				case NON_QUOTED_IDENTIFIER:
				case QUOTED_IDENTIFIER:
				case REAL:
				case HEX_LITERAL:
					atom_expression();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					unary_expression_AST = currentAST.root;
					break;
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			returnAST = unary_expression_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Chooses among a constant, an aggregate call, a parenthesised expression, a three-part
		/// column and a single identifier. Parentheses leave no nodes here, so "(a + b) * c" is
		/// ASTERISK(PLUS(a, b), c) with the grouping held only by shape.
		/// </summary>
		public void atom_expression()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST atom_expression_AST = null;

			switch (LA(1))
			{
				case INTEGER:
				case NULL:
				case UNICODE_LITERAL:
				case ASCII_LITERAL:
				case REAL:
				case HEX_LITERAL:
					constant();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					atom_expression_AST = currentAST.root;
					break;
				case COUNT:
				case AVG:
				case MAX:
				case MIN:
				case SUM:
					function();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					atom_expression_AST = currentAST.root;
					break;
				case LPAREN:
					match(LPAREN);
					arithmetic_expression();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					match(RPAREN);
					if (inputState.guessing == 0)
					{
						// Like column, this wraps the whole text gathered so far in parentheses
						// after the inner expression has appended its own text.
						colname = "(" + colname + ")";
					}
					atom_expression_AST = currentAST.root;
					break;
				default:
					// An identifier followed by a dot is treated as a three-part column name; a
					// two-part name will fail at displayed_column's second dot.
					if ((LA(1) == NON_QUOTED_IDENTIFIER || LA(1) == QUOTED_IDENTIFIER) && LA(2) == DOT)
					{
						displayed_column();
						if (inputState.guessing == 0)
						{
							astFactory.addASTChild(currentAST, returnAST);
						}
						atom_expression_AST = currentAST.root;
					}
					else if ((LA(1) == NON_QUOTED_IDENTIFIER || LA(1) == QUOTED_IDENTIFIER) && tokenSet_7_.member(LA(2)))
					{
						// A lone identifier is accepted only when the next token is in
						// tokenSet_7_; otherwise the atom cannot be parsed and an exception is
						// thrown.
						identifier();
						if (inputState.guessing == 0)
						{
							astFactory.addASTChild(currentAST, returnAST);
						}
						atom_expression_AST = currentAST.root;
					}
					else
					{
						throw new antlr.NoViableAltException(LT(1), getFilename());
					}
					break;
			}

			returnAST = atom_expression_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Turns one literal token into a leaf node and appends its text to colname. String
		/// literals go through string_literal, which does its own append.
		/// </summary>
		public void constant()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST constant_AST = null;

			switch (LA(1))
			{
				case INTEGER:
				{
					antlr.IToken integerToken = LT(1);
					antlr.collections.AST integer_AST = astFactory.create(integerToken);
					astFactory.addASTChild(currentAST, integer_AST);
					match(INTEGER);
					if (inputState.guessing == 0)
					{
						colname += integerToken.getText();
					}
					constant_AST = currentAST.root;
					break;
				}
				case REAL:
				{
					antlr.IToken realToken = LT(1);
					antlr.collections.AST real_AST = astFactory.create(realToken);
					astFactory.addASTChild(currentAST, real_AST);
					match(REAL);
					if (inputState.guessing == 0)
					{
						colname += realToken.getText();
					}
					constant_AST = currentAST.root;
					break;
				}
				case NULL:
				{
					antlr.IToken nullToken = LT(1);
					antlr.collections.AST null_AST = astFactory.create(nullToken);
					astFactory.addASTChild(currentAST, null_AST);
					match(NULL);
					if (inputState.guessing == 0)
					{
						colname += nullToken.getText();
					}
					constant_AST = currentAST.root;
					break;
				}
				case UNICODE_LITERAL:
				case ASCII_LITERAL:
					string_literal();
					if (inputState.guessing == 0)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					constant_AST = currentAST.root;
					break;
				case HEX_LITERAL:
				{
					antlr.IToken hexToken = LT(1);
					antlr.collections.AST hex_AST = astFactory.create(hexToken);
					astFactory.addASTChild(currentAST, hex_AST);
					match(HEX_LITERAL);
					if (inputState.guessing == 0)
					{
						colname += hexToken.getText();
					}
					constant_AST = currentAST.root;
					break;
				}
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			returnAST = constant_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Parses COUNT and the AVG, MAX, MIN and SUM aggregates into a GROUP_FUNCTION node and
		/// builds their display text, for example "count(*)" or "sum(" plus the argument text plus
		/// ")". COUNT gets a fresh tree shape; the other four keep the aggregate token as root.
		/// </summary>
		public void function()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST function_AST = null;
			antlr.IToken distinctToken = null;
			antlr.collections.AST distinct_AST = null;
			antlr.collections.AST expression_AST = null;

			int la1 = LA(1);
			// la1 is read once so that both branch tests compare the same token type.
			if (la1 == COUNT)
			{
				antlr.collections.AST count_AST = astFactory.create(LT(1));
				astFactory.makeASTRoot(currentAST, count_AST);
				match(COUNT);
				match(LPAREN);
				if (inputState.guessing == 0)
				{
					// "count(" is appended before the argument, so the argument text lands inside
					// it; the closing ")" is appended after RPAREN is matched.
					colname += "count(";
				}
				switch (LA(1))
				{
					case ASTERISK:
					{
						antlr.collections.AST asterisk_AST = astFactory.create(LT(1));
						astFactory.addASTChild(currentAST, asterisk_AST);
						match(ASTERISK);
						if (inputState.guessing == 0)
						{
							function_AST = currentAST.root;
							colname += "*";
							// COUNT(*) becomes GROUP_FUNCTION over a new COUNT node with text
							// "count" whose only child is the "*" node; the original COUNT token
							// node is not kept.
							function_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(GROUP_FUNCTION, "group_function"), astFactory.make(new antlr.collections.AST[] { astFactory.create(COUNT, "count"), asterisk_AST }) });
							currentAST.root = function_AST;
							if (function_AST != null && function_AST.getFirstChild() != null)
								currentAST.child = function_AST.getFirstChild();
							else
								currentAST.child = function_AST;
							currentAST.advanceChildToEnd();
						}
						break;
					}
					case LPAREN:
					case ALL:
					case DISTINCT:
					case INTEGER:
					case NULL:
					case PLUS:
					case MINUS:
					case COUNT:
					case AVG:
					case MAX:
					case MIN:
					case SUM:
					case UNICODE_LITERAL:
					case ASCII_LITERAL:
					case NON_QUOTED_IDENTIFIER:
					case QUOTED_IDENTIFIER:
					case REAL:
					case HEX_LITERAL:
					{
						switch (LA(1))
						{
							case ALL:
							{
								antlr.collections.AST all_AST = astFactory.create(LT(1));
								astFactory.addASTChild(currentAST, all_AST);
								match(ALL);
								break;
							}
							case DISTINCT:
								distinctToken = LT(1);
								distinct_AST = astFactory.create(distinctToken);
								astFactory.addASTChild(currentAST, distinct_AST);
								match(DISTINCT);
								if (inputState.guessing == 0)
								{
									// DISTINCT is appended with no separator, so the argument text
									// follows it directly; ALL appends nothing, so "count(ALL x)"
									// and "count(x)" give the same text.
									colname += "DISTINCT";
								}
								break;
							case LPAREN:
							case INTEGER:
							case NULL:
							case PLUS:
							case MINUS:
							case COUNT:
							case AVG:
							case MAX:
							case MIN:
							case SUM:
							case UNICODE_LITERAL:
							case ASCII_LITERAL:
							case NON_QUOTED_IDENTIFIER:
							case QUOTED_IDENTIFIER:
							case REAL:
							case HEX_LITERAL:
								break;
							default:
								throw new antlr.NoViableAltException(LT(1), getFilename());
						}
						arithmetic_expression();
						if (inputState.guessing == 0)
						{
							// The argument tree is kept aside because the tree is rebuilt from
							// fresh nodes below and only this subtree is carried over.
							expression_AST = returnAST;
							astFactory.addASTChild(currentAST, returnAST);
						}
						if (inputState.guessing == 0)
						{
							function_AST = currentAST.root;
							// COUNT without DISTINCT, whether or not ALL was written, becomes
							// GROUP_FUNCTION(COUNT(all, expr)) with a fresh "all" node; with
							// DISTINCT it becomes GROUP_FUNCTION(COUNT(distinct, expr)). A tree
							// pass therefore always finds the quantifier as the first child.
							if (distinctToken == null)
								function_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(GROUP_FUNCTION, "group_function"), astFactory.make(new antlr.collections.AST[] { astFactory.create(COUNT, "count"), astFactory.create(ALL, "all"), expression_AST }) });
							else
								function_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(GROUP_FUNCTION, "group_function"), astFactory.make(new antlr.collections.AST[] { astFactory.create(COUNT, "count"), astFactory.create(DISTINCT, "distinct"), expression_AST }) });
							currentAST.root = function_AST;
							if (function_AST != null && function_AST.getFirstChild() != null)
								currentAST.child = function_AST.getFirstChild();
							else
								currentAST.child = function_AST;
							currentAST.advanceChildToEnd();
						}
						break;
					}
					default:
						throw new antlr.NoViableAltException(LT(1), getFilename());
				}
				match(RPAREN);
				if (inputState.guessing == 0)
				{
					colname += ")";
				}
				function_AST = currentAST.root;
			}
			else if (la1 >= AVG && la1 <= SUM)
			{
				// The enclosing branch covers token types 57 to 60, matching exactly these four
				// cases, so the default here cannot be reached from that branch.
				switch (LA(1))
				{
					case AVG:
					{
						antlr.collections.AST avg_AST = astFactory.create(LT(1));
						astFactory.makeASTRoot(currentAST, avg_AST);
						match(AVG);
						if (inputState.guessing == 0)
						{
							colname += "avg";
						}
						break;
					}
					case MAX:
					{
						antlr.collections.AST max_AST = astFactory.create(LT(1));
						astFactory.makeASTRoot(currentAST, max_AST);
						match(MAX);
						if (inputState.guessing == 0)
						{
							colname += "max";
						}
						break;
					}
					case MIN:
					{
						antlr.collections.AST min_AST = astFactory.create(LT(1));
						astFactory.makeASTRoot(currentAST, min_AST);
						match(MIN);
						if (inputState.guessing == 0)
						{
							colname += "min";
						}
						break;
					}
					case SUM:
					{
						antlr.collections.AST sum_AST = astFactory.create(LT(1));
						astFactory.makeASTRoot(currentAST, sum_AST);
						match(SUM);
						if (inputState.guessing == 0)
						{
							colname += "sum";
						}
						break;
					}
					default:
						throw new antlr.NoViableAltException(LT(1), getFilename());
				}
				match(LPAREN);
				if (inputState.guessing == 0)
				{
					colname += "(";
				}
				switch (LA(1))
				{
					case ALL:
					{
						antlr.collections.AST all_AST = astFactory.create(LT(1));
						astFactory.addASTChild(currentAST, all_AST);
						match(ALL);
						break;
					}
					case DISTINCT:
					{
						antlr.collections.AST aggregateDistinct_AST = astFactory.create(LT(1));
						astFactory.addASTChild(currentAST, aggregateDistinct_AST);
						match(DISTINCT);
						if (inputState.guessing == 0)
						{
							colname += "DISTINCT";
						}
						break;
					}
					case LPAREN:
					// RPAREN is accepted straight after "(", so an empty call such as "sum()"
					// parses, with text "sum()" and no argument node.
					case RPAREN:
					case INTEGER:
					case NULL:
					case PLUS:
					case MINUS:
					case COUNT:
					case AVG:
					case MAX:
					case MIN:
					case SUM:
					case UNICODE_LITERAL:
					case ASCII_LITERAL:
					case NON_QUOTED_IDENTIFIER:
					case QUOTED_IDENTIFIER:
					case REAL:
					case HEX_LITERAL:
						break;
					default:
						throw new antlr.NoViableAltException(LT(1), getFilename());
				}
				switch (LA(1))
				{
					case LPAREN:
					case INTEGER:
					case NULL:
					case PLUS:
					case MINUS:
					case COUNT:
					case AVG:
					case MAX:
					case MIN:
					case SUM:
					case UNICODE_LITERAL:
					case ASCII_LITERAL:
					case NON_QUOTED_IDENTIFIER:
					case QUOTED_IDENTIFIER:
					case REAL:
					case HEX_LITERAL:
						arithmetic_expression();
						if (inputState.guessing == 0)
						{
							astFactory.addASTChild(currentAST, returnAST);
						}
						break;
					case RPAREN:
						break;
					default:
						throw new antlr.NoViableAltException(LT(1), getFilename());
				}
				match(RPAREN);
				if (inputState.guessing == 0)
				{
					colname += ")";
				}
				if (inputState.guessing == 0)
				{
					function_AST = currentAST.root;
					// The aggregate token is already root over any ALL or DISTINCT node and the
					// argument, so "max(x)" becomes GROUP_FUNCTION(MAX(x)).
					function_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(GROUP_FUNCTION, "group_function"), function_AST });
					currentAST.root = function_AST;
					if (function_AST != null && function_AST.getFirstChild() != null)
						currentAST.child = function_AST.getFirstChild();
					else
						currentAST.child = function_AST;
					currentAST.advanceChildToEnd();
				}
				function_AST = currentAST.root;
			}
			else
			{
				throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			returnAST = function_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Accepts a quoted or unquoted identifier as a leaf node and appends its text, exactly as
		/// the lexer produced it, to colname.
		/// </summary>
		public void identifier()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST identifier_AST = null;

			switch (LA(1))
			{
				case NON_QUOTED_IDENTIFIER:
				{
					antlr.IToken plainToken = LT(1);
					antlr.collections.AST plain_AST = astFactory.create(plainToken);
					astFactory.addASTChild(currentAST, plain_AST);
					match(NON_QUOTED_IDENTIFIER);
					if (inputState.guessing == 0)
					{
						colname += plainToken.getText();
					}
					identifier_AST = currentAST.root;
					break;
				}
				case QUOTED_IDENTIFIER:
				{
					antlr.IToken quotedToken = LT(1);
					antlr.collections.AST quoted_AST = astFactory.create(quotedToken);
					astFactory.addASTChild(currentAST, quoted_AST);
					match(QUOTED_IDENTIFIER);
					if (inputState.guessing == 0)
					{
						colname += quotedToken.getText();
					}
					identifier_AST = currentAST.root;
					break;
				}
				default:
					throw new antlr.NoViableAltException(LT(1), getFilename());
			}

			returnAST = identifier_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Parses comma-separated two-part table names into a FROM_LIST node, one DISPLAY_TABLE
		/// child per table in source order.
		/// </summary>
		public void from_list()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST from_list_AST = null;

			displayed_table();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			while (LA(1) == COMMA)
			{
				match(COMMA);
				displayed_table();
				if (inputState.guessing == 0)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
			}
			if (inputState.guessing == 0)
			{
				from_list_AST = currentAST.root;
				from_list_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(FROM_LIST, "from_list"), from_list_AST });
				currentAST.root = from_list_AST;
				if (from_list_AST != null && from_list_AST.getFirstChild() != null)
					currentAST.child = from_list_AST.getFirstChild();
				else
					currentAST.child = from_list_AST;
				currentAST.advanceChildToEnd();
			}
			from_list_AST = currentAST.root;

			returnAST = from_list_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Accepts exactly two identifiers joined by one dot, for example "s.t", building
		/// DISPLAY_TABLE with children identifier, dot, identifier. A bare "t" fails at the DOT
		/// match. It also appends "s.t" to colname.
		/// </summary>
		public void displayed_table()
		{
			returnAST = null;
			antlr.ASTPair currentAST = antlr.ASTPair.GetInstance();
			antlr.collections.AST displayed_table_AST = null;

			identifier();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			antlr.collections.AST dot_AST = astFactory.create(LT(1));
			astFactory.addASTChild(currentAST, dot_AST);
			match(DOT);
			if (inputState.guessing == 0)
			{
				colname += ".";
			}
			identifier();
			if (inputState.guessing == 0)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			if (inputState.guessing == 0)
			{
				displayed_table_AST = currentAST.root;
				displayed_table_AST = astFactory.make(new antlr.collections.AST[] { astFactory.create(DISPLAY_TABLE, "displayed_table"), displayed_table_AST });
				currentAST.root = displayed_table_AST;
				if (displayed_table_AST != null && displayed_table_AST.getFirstChild() != null)
					currentAST.child = displayed_table_AST.getFirstChild();
				else
					currentAST.child = displayed_table_AST;
				currentAST.advanceChildToEnd();
			}
			displayed_table_AST = currentAST.root;

			returnAST = displayed_table_AST;
			antlr.ASTPair.PutInstance(currentAST);
		}

		/// <summary>
		/// Keeps a factory supplied before construction and creates one only when none exists;
		/// either way the factory is told the highest node type.
		/// </summary>
		private void initializeFactory()
		{
			if (astFactory == null)
			{
				astFactory = new antlr.ASTFactory();
			}
			initializeASTFactory(astFactory);
		}

		public static void initializeASTFactory(antlr.ASTFactory factory)
		{
			// NUMBER (83) is the highest token type, so the factory is prepared for every type
			// from 0 to 83, including the synthetic ones.
			factory.setMaxNodeType(NUMBER);
		}

		/// <summary>
		/// Each long array is the word data for an antlr BitSet: bit n of word n / 64 is set when
		/// token type n is in the set. The lookahead checks in select_item, sorted_define,
		/// parenthesis_expression and atom_expression test LA(1) and LA(2) against these sets.
		/// </summary>
		private static long[] mk_tokenSet_0_()
		{
			long[] data = { -2374382161743577088L, 15L, 0L, 0L };
			return data;
		}

		private static long[] mk_tokenSet_1_()
		{
			long[] data = { -18999556226154496L, 15L, 0L, 0L };
			return data;
		}

		private static long[] mk_tokenSet_2_()
		{
			long[] data = { 36028797023158272L, 3L, 0L, 0L };
			return data;
		}

		private static long[] mk_tokenSet_3_()
		{
			long[] data = { -2333849738914299902L, 15L, 0L, 0L };
			return data;
		}

		private static long[] mk_tokenSet_4_()
		{
			// This set has two words rather than four; membership tests for higher types fall
			// outside the array.
			long[] data = { 26048724994L, 0L };
			return data;
		}

		private static long[] mk_tokenSet_5_()
		{
			long[] data = { -2374381611987763200L, 15L, 0L, 0L };
			return data;
		}

		private static long[] mk_tokenSet_6_()
		{
			long[] data = { -2333428102253772800L, 15L, 0L, 0L };
			return data;
		}

		private static long[] mk_tokenSet_7_()
		{
			long[] data = { 2323716663131766786L, 3L, 0L, 0L };
			return data;
		}

		/// <summary>
		/// Display names indexed by token type, used when errors report a token. Keywords appear as
		/// lower-case quoted words and other tokens as upper-case names; entries 0 and 2 are
		/// placeholders that keep the indexes aligned with the constants above.
		/// </summary>
		public static readonly string[] tokenNames_ = new string[] {
			"\"<0>\"",
			"\"EOF\"",
			"\"<2>\"",
			"\"NULL_TREE_LOOKAHEAD\"",
			"\"SELECT_STATEMENT\"",
			"\"SELECT_LIST\"",
			"\"SELECT_ELEMENT\"",
			"\"SELECT_EXPR\"",
			"\"SELECT_ITEM\"",
			"\"FROM_LIST\"",
			"\"WHERE_CONDITION\"",
			"\"SQL_IDENTIFIER\"",
			"\"SQL_LITERAL\"",
			"\"GROUP_FUNCTION\"",
			"\"GROUP_CONDITION\"",
			"\"GROUP_ELEMENT\"",
			"\"ORDER_CONDITION\"",
			"\"HAVING_CONDITION\"",
			"\"TABLE_COLUMNS\"",
			"\"DISPLAY_TABLE\"",
			"\"DISPLAY_COLUMN\"",
			"\"SEMICOLON\"",
			"\"LPAREN\"",
			"\"RPAREN\"",
			"\"select\"",
			"\"all\"",
			"\"distinct\"",
			"\"ASTERISK\"",
			"\"COMMA\"",
			"\"where\"",
			"\"order\"",
			"\"by\"",
			"\"INTEGER\"",
			"\"asc\"",
			"\"desc\"",
			"\"group\"",
			"\"having\"",
			"\"or\"",
			"\"and\"",
			"\"not\"",
			"\"EQ\"",
			"\"NE\"",
			"\"LI\"",
			"\"GT\"",
			"\"LE\"",
			"\"GE\"",
			"\"is\"",
			"\"null\"",
			"\"like\"",
			"\"escape\"",
			"\"PLUS\"",
			"\"MINUS\"",
			"\"DIVIDE\"",
			"\"from\"",
			"\"DOT_STAR\"",
			"\"DOT\"",
			"\"count\"",
			"\"avg\"",
			"\"max\"",
			"\"min\"",
			"\"sum\"",
			"\"as\"",
			"\"UNICODE_LITERAL\"",
			"\"ASCII_LITERAL\"",
			"\"NON_QUOTED_IDENTIFIER\"",
			"\"QUOTED_IDENTIFIER\"",
			"\"REAL\"",
			"\"HEX_LITERAL\"",
			"\"any\"",
			"\"close\"",
			"\"column\"",
			"\"is null\"",
			"\"is not null\"",
			"\"not like\"",
			"\"uminus\"",
			"\"uplus\"",
			"\"COLON\"",
			"\"WS\"",
			"\"SINGLE_LINE_COMMENT\"",
			"\"MULTI_LINE_COMMENT\"",
			"\"LETTER\"",
			"\"DIGIT\"",
			"\"EXPONENT\"",
			"\"NUMBER\""
		};

		/// <summary>
		/// Built once when the class loads and shared by all parser objects, since lookahead checks
		/// only read them.
		/// </summary>
		public static readonly antlr.collections.impl.BitSet tokenSet_0_ = new antlr.collections.impl.BitSet(mk_tokenSet_0_());
		public static readonly antlr.collections.impl.BitSet tokenSet_1_ = new antlr.collections.impl.BitSet(mk_tokenSet_1_());
		public static readonly antlr.collections.impl.BitSet tokenSet_2_ = new antlr.collections.impl.BitSet(mk_tokenSet_2_());
		public static readonly antlr.collections.impl.BitSet tokenSet_3_ = new antlr.collections.impl.BitSet(mk_tokenSet_3_());
		public static readonly antlr.collections.impl.BitSet tokenSet_4_ = new antlr.collections.impl.BitSet(mk_tokenSet_4_());
		public static readonly antlr.collections.impl.BitSet tokenSet_5_ = new antlr.collections.impl.BitSet(mk_tokenSet_5_());
		public static readonly antlr.collections.impl.BitSet tokenSet_6_ = new antlr.collections.impl.BitSet(mk_tokenSet_6_());
		public static readonly antlr.collections.impl.BitSet tokenSet_7_ = new antlr.collections.impl.BitSet(mk_tokenSet_7_());
	}
}
