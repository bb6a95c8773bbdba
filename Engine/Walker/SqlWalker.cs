/*
 * Evaluates an already-built SQL expression tree into a boolean condition result or a value, by
 * walking it top-down through a chain of recursive methods. The chain runs from logical_expr
 * (AND/OR/NOT) to comp_exp (comparisons, LIKE, IS NULL), then arith_expr (binary arithmetic),
 * unary_expr (sign), and atom_expr with its helpers constant, string_literal, count_function,
 * identifier and displayed_column. Each method takes the current node, consumes one subtree, and
 * leaves the node that follows it in the inherited retTree_ field, which the caller must read
 * before its next call. Every leaf value is produced through protected virtual hooks such as
 * evaluate, makeInt and the aggregate methods, and these return null in this class.
 */
namespace Parser.Walker {
using System;

using antlr.collections;
using NoViableAltException = antlr.NoViableAltException;
using MismatchedTokenException = antlr.MismatchedTokenException;
using TokenStream = antlr.TokenStream;
using ANTLRException = antlr.ANTLRException;

using Parser;

using Item;

    
/// <summary>
/// Tree walker whose methods evaluate the nodes they match instead of building anything. Operator
/// nodes hold their operands as children, so each operator case saves the node, descends to its
/// first child, walks the children in order, then returns to the saved node and steps to its next
/// sibling.
/// </summary>
internal class SqlWalker : antlr.TreeParser
{
/// <summary>
/// Token type codes matched against each node's Type. They must agree with the types carried by the
/// nodes of the tree being walked, and each value is also the index of its name in tokenNames_.
/// </summary>
public const int EOF=1;
public const int NULL_TREE_LOOKAHEAD=3;
public const int SELECT_STATEMENT=4;
public const int SELECT_LIST=5;
public const int SELECT_ELEMENT=6;
public const int SELECT_EXPR=7;
public const int SELECT_ITEM=8;
public const int FROM_LIST=9;
public const int WHERE_CONDITION=10;
public const int SQL_IDENTIFIER=11;
public const int SQL_LITERAL=12;
public const int GROUP_FUNCTION=13;
public const int GROUP_CONDITION=14;
public const int GROUP_ELEMENT=15;
public const int ORDER_CONDITION=16;
public const int HAVING_CONDITION=17;
public const int TABLE_COLUMNS=18;
public const int DISPLAY_TABLE=19;
public const int DISPLAY_COLUMN=20;
public const int SEMICOLON=21;
public const int LPAREN=22;
public const int RPAREN=23;
public const int SELECT=24;
public const int ALL=25;
public const int DISTINCT=26;
public const int ASTERISK=27;
public const int COMMA=28;
public const int WHERE=29;
public const int ORDER=30;
public const int BY=31;
public const int INTEGER=32;
public const int ASC=33;
public const int DESC=34;
public const int GROUP=35;
public const int HAVING=36;
public const int OR=37;
public const int AND=38;
public const int NOT=39;
public const int EQ=40;
public const int NE=41;
public const int LI=42;
public const int GT=43;
public const int LE=44;
public const int GE=45;
public const int IS=46;
public const int NULL=47;
public const int LIKE=48;
public const int ESCAPE=49;
public const int PLUS=50;
public const int MINUS=51;
public const int DIVIDE=52;
public const int FROM=53;
public const int DOT_STAR=54;
public const int DOT=55;
public const int COUNT=56;
public const int AVG=57;
public const int MAX=58;
public const int MIN=59;
public const int SUM=60;
public const int AS=61;
public const int UNICODE_LITERAL=62;
public const int ASCII_LITERAL=63;
public const int NON_QUOTED_IDENTIFIER=64;
public const int QUOTED_IDENTIFIER=65;
public const int REAL=66;
public const int HEX_LITERAL=67;
public const int ANY=68;
public const int CLOSE=69;
public const int COLUMN=70;
public const int IS_NULL=71;
public const int IS_NOT_NULL=72;
public const int NOT_LIKE=73;
public const int UNARY_MINUS=74;
public const int UNARY_PLUS=75;
public const int COLON=76;
public const int WS=77;
public const int SINGLE_LINE_COMMENT=78;
public const int MULTI_LINE_COMMENT=79;
public const int LETTER=80;
public const int DIGIT=81;
public const int EXPONENT=82;
public const int NUMBER=83;
        
    /// <summary>
    /// The aggregate hooks below (count, sum, avg, min, max) receive all as true for ALL or no
    /// qualifier and false for DISTINCT, plus the already evaluated operand. The base versions
    /// return null without using their arguments.
    /// </summary>
    protected virtual Item.MatheOperator count(bool all,Item.MatheOperator mo) {
        Item.MatheOperator v=null; return v;
    }
    
    protected virtual Item.MatheOperator sum(bool all,Item.MatheOperator mo) {
        Item.MatheOperator v=null; return v;
    }
    
    protected virtual Item.MatheOperator avg(bool all,Item.MatheOperator mo) {
        Item.MatheOperator v=null; return v;
    }
    
    protected virtual Item.MatheOperator min(bool all,Item.MatheOperator mo) {
        Item.MatheOperator v=null; return v;
    }
    
    protected virtual Item.MatheOperator max(bool all,Item.MatheOperator mo) {
        Item.MatheOperator v=null; return v;
    }
    
    /// <summary>
    /// Hook for named values: atom_expr passes identifier text and SELECT_ITEM node text, and
    /// displayed_column passes a dotted three-part name. It returns null in this class.
    /// </summary>
    protected virtual Item.MatheOperator evaluate(string column) {
        Item.MatheOperator v=null; return v;
    }
    
    /// <summary>
    /// Receives the text of a GROUP_ELEMENT node from atom_expr; it returns null in this class.
    /// </summary>
    protected virtual Item.MatheOperator groupID(string gID) {
        Item.MatheOperator v=null; return v;
    }
    
    /// <summary>
    /// makeInt receives parsed INTEGER and HEX_LITERAL values, makeFloat REAL values and makeNull
    /// the NULL keyword. All three return null in this class.
    /// </summary>
    protected virtual Item.MatheOperator makeInt(int i) {
        Item.MatheOperator v=null; return v;
    }
    
    protected virtual Item.MatheOperator makeFloat(float f) {
        Item.MatheOperator v=null; return v;
    }
    
    protected virtual Item.MatheOperator makeNull() {
        Item.MatheOperator v=null; return v;
    }
    
    /// <summary>
    /// Receives literal text and the delimiter string "'" from string_literal; it returns null in
    /// this class.
    /// </summary>
    protected virtual Item.MatheOperator makeString(string text,string delim) {
        Item.MatheOperator v=null; return v;
    }
    /// <summary>
    /// Hands the name table to the inherited tokenNames field, so the base class can look up a
    /// token type's name by its index.
    /// </summary>
    public SqlWalker() {
tokenNames = tokenNames_;
    }

	/// <summary>
	/// Returns the truth of a condition subtree. AND, OR and NOT recurse into this method, while
	/// comparison nodes are passed to comp_exp. Any other node type throws NoViableAltException.
	/// </summary>
	public  bool  logical_expr(AST _t) {
		bool returnValue = false;
		
		AST logical_expr_AST_in = _t;
		bool n1 = false; bool n2=false;
		
		// An empty tree becomes ASTNULL, whose type matches no case here, so a missing condition
		// ends in NoViableAltException rather than a null dereference.
		if (_t == null)
		_t = ASTNULL;
		switch ( _t.Type ) {
		case AND:
		{
			// The AND node is kept so that the walk can return to it after its two children and
			// continue with its next sibling.
			AST __t66 = _t;
			AST tmp12_AST_in = (AST)_t;
			match(_t,AND);
			// The first child is the left operand. Its call leaves retTree_ at the right operand,
			// which is read before the second call.
			_t = _t.getFirstChild();
			n1=logical_expr(_t);
			_t = retTree_;
			n2=logical_expr(_t);
			_t = retTree_;
			_t = __t66;
			_t = _t.getNextSibling();
			// The non-short-circuit & and | mean both operands are always walked and all of their
			// hooks are called, even when the left side alone fixes the result.
			returnValue = n1 & n2;
			break;
		}
		case OR:
		{
			AST __t67 = _t;
			AST tmp13_AST_in = (AST)_t;
			match(_t,OR);
			_t = _t.getFirstChild();
			n1=logical_expr(_t);
			_t = retTree_;
			n2=logical_expr(_t);
			_t = retTree_;
			_t = __t67;
			_t = _t.getNextSibling();
			returnValue = n1 | n2;
			break;
		}
		// NOT has one child. For example, NOT(EQ(a, b)) returns the inverse of a.eq(b).
		case NOT:
		{
			AST __t68 = _t;
			AST tmp14_AST_in = (AST)_t;
			match(_t,NOT);
			_t = _t.getFirstChild();
			n1=logical_expr(_t);
			_t = retTree_;
			_t = __t68;
			_t = _t.getNextSibling();	returnValue = !n1;
				break;
			}
			// The comparison cases here must match the cases that comp_exp accepts; a type listed
			// here but not there would throw inside comp_exp.
			case EQ:
			case NE:
			case LI:
			case GT:
			case LE:
			case GE:
			case LIKE:
			case IS_NULL:
			case IS_NOT_NULL:
			case NOT_LIKE:
			{
				returnValue=comp_exp(_t);
				_t = retTree_;
				break;
			}
			default:
			{
				throw new NoViableAltException(_t);
			}
			 }
			retTree_ = _t;
			return returnValue;
		}
		
		/// <summary>
		/// Evaluates one comparison node. Its operand children go through arith_expr, and the
		/// result comes from the method of the left operand that matches the operator (eq, ne, lt,
		/// gt, le, ge, like, isNull).
		/// </summary>
		public  bool  comp_exp(AST _t) {
			bool returnValue = false;
			
			AST comp_exp_AST_in = _t;
			// escape stays null unless a LIKE or NOT LIKE node has an ESCAPE clause, so like() can
			// receive null as its escape argument.
			Item.MatheOperator result1 = null, result2 = null, escape = null;
			
			if (_t == null)
			_t = ASTNULL;
			switch ( _t.Type ) {
			case EQ:
			{
				AST __t70 = _t;
				AST tmp15_AST_in = (AST)_t;
				match(_t,EQ);
				_t = _t.getFirstChild();
				result1=arith_expr(_t);
				_t = retTree_;
				result2=arith_expr(_t);
				_t = retTree_;
				_t = __t70;
				_t = _t.getNextSibling();
				// The operand order is kept: the left child is the receiver and the right child is
				// the argument, so GT(a, b) becomes a.gt(b).
				returnValue=result1.eq(result2);
				break;
			}
			case NE:
			{
				AST __t71 = _t;
				AST tmp16_AST_in = (AST)_t;
				match(_t,NE);
				_t = _t.getFirstChild();
				result1=arith_expr(_t);
				_t = retTree_;
				result2=arith_expr(_t);
				_t = retTree_;
				_t = __t71;
				_t = _t.getNextSibling();
				returnValue=result1.ne(result2);
				break;
			}
			// The LI node type is evaluated with lt.
			case LI:
			{
				AST __t72 = _t;
				AST tmp17_AST_in = (AST)_t;
				match(_t,LI);
				_t = _t.getFirstChild();
				result1=arith_expr(_t);
				_t = retTree_;
				result2=arith_expr(_t);
				_t = retTree_;
				_t = __t72;
				_t = _t.getNextSibling();
				returnValue=result1.lt(result2);
				break;
			}
			case GT:
				{
					AST __t73 = _t;
					AST tmp18_AST_in = (AST)_t;
					match(_t,GT);
					_t = _t.getFirstChild();
					result1=arith_expr(_t);
					_t = retTree_;
					result2=arith_expr(_t);
					_t = retTree_;
					_t = __t73;
					_t = _t.getNextSibling();	returnValue=result1.gt(result2);
						break;
					}
					case LE:
					{
						AST __t74 = _t;
						AST tmp19_AST_in = (AST)_t;
						match(_t,LE);
						_t = _t.getFirstChild();
						result1=arith_expr(_t);
						_t = retTree_;
						result2=arith_expr(_t);
						_t = retTree_;
						_t = __t74;
						_t = _t.getNextSibling();						returnValue=result1.le(result2);
						break;
					}
					case GE:
					{
						AST __t75 = _t;
						AST tmp20_AST_in = (AST)_t;
						match(_t,GE);
						_t = _t.getFirstChild();
						result1=arith_expr(_t);
						_t = retTree_;
						result2=arith_expr(_t);
						_t = retTree_;
						_t = __t75;
						_t = _t.getNextSibling();						returnValue=result1.ge(result2);
						break;
					}
					// A LIKE node has two operand children, optionally followed by an ESCAPE node
					// and a string literal sibling, as in LIKE(x, pattern, ESCAPE, literal).
					case LIKE:
					{
						AST __t76 = _t;
						AST tmp21_AST_in = (AST)_t;
						match(_t,LIKE);
						_t = _t.getFirstChild();
						result1=arith_expr(_t);
						_t = retTree_;
						result2=arith_expr(_t);
						_t = retTree_;
						// Without an escape clause, the node after the pattern is null. It becomes
						// ASTNULL, and its type is handled by the NULL_TREE_LOOKAHEAD case below
						// as the empty option.
						if (_t == null)
						_t = ASTNULL;
						switch ( _t.Type ) {
						case ESCAPE:
						{
							AST tmp22_AST_in = (AST)_t;
							match(_t,ESCAPE);
							_t = _t.getNextSibling();
							// The escape value has to be a string literal node; a number or an
							// identifier here throws NoViableAltException.
							escape=string_literal(_t);
							_t = retTree_;
							break;
						}
						case NULL_TREE_LOOKAHEAD:
						{
							break;
						}
						default:
						{
							throw new NoViableAltException(_t);
						}
						 }
						_t = __t76;
						_t = _t.getNextSibling();
						// LIKE and NOT LIKE share the same like method, and its third argument is
						// true for LIKE and false for NOT LIKE.
						returnValue=result1.like(result2, escape, true);
						break;
					}
					case NOT_LIKE:
					{
						AST __t79 = _t;
						AST tmp24_AST_in = (AST)_t;
						match(_t,NOT_LIKE);
						_t = _t.getFirstChild();
						result1=arith_expr(_t);
						_t = retTree_;
						result2=arith_expr(_t);
						_t = retTree_;
						if (_t == null)
						_t = ASTNULL;
						switch ( _t.Type ) {
						case ESCAPE:
						{
							AST tmp25_AST_in = (AST)_t;
							match(_t,ESCAPE);
							_t = _t.getNextSibling();
							escape=string_literal(_t);
							_t = retTree_;
							break;
						}
						case NULL_TREE_LOOKAHEAD:
						{
							break;
						}
						default:
						{
							throw new NoViableAltException(_t);
						}
						 }
						_t = __t79;
						_t = _t.getNextSibling();
						returnValue=result1.like(result2,escape,false);
						break;
					}
					// IS NULL and IS NOT NULL have a single operand child. The NOT form simply
					// inverts isNull() on that operand.
					case IS_NULL:
					{
						AST __t82 = _t;
						AST tmp27_AST_in = (AST)_t;
						match(_t,IS_NULL);
						_t = _t.getFirstChild();
						result1=arith_expr(_t);
						_t = retTree_;
						_t = __t82;
						_t = _t.getNextSibling();
						returnValue=result1.isNull();
						break;
					}
					case IS_NOT_NULL:
					{
						AST __t83 = _t;
						AST tmp28_AST_in = (AST)_t;
						match(_t,IS_NOT_NULL);
						_t = _t.getFirstChild();
						result1=arith_expr(_t);
						_t = retTree_;
						_t = __t83;
						_t = _t.getNextSibling();
						returnValue=!result1.isNull();
						break;
					}
					default:
					{
						throw new NoViableAltException(_t);
					}
					 }
					retTree_ = _t;
					return returnValue;
				}
				
				/// <summary>
				/// Evaluates an arithmetic subtree to a MatheOperator. Binary nodes recurse here on
				/// both children. Every other value-producing type is passed to unary_expr, and
				/// anything else throws NoViableAltException.
				/// </summary>
				public  Item.MatheOperator  arith_expr(AST _t) {
					Item.MatheOperator returnValue = null;
					
					AST arith_expr_AST_in = _t;
					Item.MatheOperator left = null, right = null;
					
					if (_t == null)
					_t = ASTNULL;
					switch ( _t.Type ) {
					// Binary arithmetic evaluates the left child before the right one and combines
					// them as left.op(right), so MINUS(a, b) gives a minus b, not b minus a.
					case PLUS:
					{
						AST __t96 = _t;
						AST tmp29_AST_in = (AST)_t;
						match(_t,PLUS);
						_t = _t.getFirstChild();
						left=arith_expr(_t);
						_t = retTree_;
						right=arith_expr(_t);
						_t = retTree_;
						_t = __t96;
						_t = _t.getNextSibling();
						returnValue=left.plus(right);
						break;
					}
					case MINUS:
					{
						AST __t97 = _t;
						AST tmp30_AST_in = (AST)_t;
						match(_t,MINUS);
						_t = _t.getFirstChild();
						left=arith_expr(_t);
						_t = retTree_;
						right=arith_expr(_t);
						_t = retTree_;
						_t = __t97;
						_t = _t.getNextSibling();
						returnValue=left.minus(right);
						break;
					}
					// In this method ASTERISK is treated as a multiplication node with two
					// children.
					case ASTERISK:
					{
						AST __t98 = _t;
						AST tmp31_AST_in = (AST)_t;
						match(_t,ASTERISK);
						_t = _t.getFirstChild();
						left=arith_expr(_t);
						_t = retTree_;
						right=arith_expr(_t);
						_t = retTree_;
						_t = __t98;
						_t = _t.getNextSibling();						returnValue=left.star(right);
						break;
					}
					case DIVIDE:
					{
						AST __t99 = _t;
						AST tmp32_AST_in = (AST)_t;
						match(_t,DIVIDE);
						_t = _t.getFirstChild();
						left=arith_expr(_t);
						_t = retTree_;
						right=arith_expr(_t);
						_t = retTree_;
						_t = __t99;
						_t = _t.getNextSibling();						returnValue=left.div(right);
						break;
					}
					// This list of types must match the cases accepted by unary_expr and
					// atom_expr, because this method does no further checking before passing the
					// node on.
					case SELECT_ITEM:
					case GROUP_FUNCTION:
					case GROUP_ELEMENT:
					case DISPLAY_COLUMN:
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
					case UNARY_MINUS:
					case UNARY_PLUS:
					{
						returnValue=unary_expr(_t);
						_t = retTree_;
						break;
					}
					default:
					{
						throw new NoViableAltException(_t);
					}
					 }
					retTree_ = _t;
					return returnValue;
				}
				
				/// <summary>
				/// Turns a quoted literal node into a value through makeString, always passing "'"
				/// as the delimiter. Any type other than the two literal kinds throws
				/// NoViableAltException.
				/// </summary>
				public  Item.MatheOperator  string_literal(AST _t) {
					Item.MatheOperator returnValue = null;
					
					AST string_literal_AST_in = _t;
					AST u = null;
					AST a1 = null;
					
					if (_t == null)
					_t = ASTNULL;
					switch ( _t.Type ) {
					case UNICODE_LITERAL:
					{
						u = (AST)_t;
						match(_t,UNICODE_LITERAL);
						_t = _t.getNextSibling();
						// For UNICODE_LITERAL the first character of the token text is removed
						// before the call, so a 6-character text passes on its last 5 characters.
						returnValue=makeString(u.getText().Substring(1),"'");
						break;
					}
					case ASCII_LITERAL:
					{
						a1 = (AST)_t;
						match(_t,ASCII_LITERAL);
						_t = _t.getNextSibling();
						// ASCII_LITERAL text is passed on exactly as it is.
						returnValue=makeString(a1.getText(),"'");
						break;
					}
					default:
					{
						throw new NoViableAltException(_t);
					}
					 }
					retTree_ = _t;
					return returnValue;
				}
				
				/// <summary>
				/// Applies sign nodes and then passes every other value node to atom_expr.
				/// </summary>
				public  Item.MatheOperator  unary_expr(AST _t) {
					Item.MatheOperator returnValue = null;
					
					AST unary_expr_AST_in = _t;
					Item.MatheOperator p = null;
					
					if (_t == null)
					_t = ASTNULL;
					switch ( _t.Type ) {
					// The child of a sign node is walked by this same method, so it can only be
					// another sign or an atom. A binary node such as PLUS under UNARY_MINUS throws
					// NoViableAltException. Nested signs apply from the inside out: - - 5 becomes
					// negate(negate(5)).
					case UNARY_MINUS:
					{
						AST __t101 = _t;
						AST tmp33_AST_in = (AST)_t;
						match(_t,UNARY_MINUS);
						_t = _t.getFirstChild();
						p=unary_expr(_t);
						_t = retTree_;
						_t = __t101;
						_t = _t.getNextSibling();
						returnValue=p.negate();
						break;
					}
					// Unary plus returns its child's value unchanged and calls no hook.
					case UNARY_PLUS:
					{
						AST __t102 = _t;
						AST tmp34_AST_in = (AST)_t;
						match(_t,UNARY_PLUS);
						_t = _t.getFirstChild();
						returnValue=unary_expr(_t);
						_t = retTree_;
						_t = __t102;
						_t = _t.getNextSibling();
						break;
					}
					case SELECT_ITEM:
					case GROUP_FUNCTION:
					case GROUP_ELEMENT:
					case DISPLAY_COLUMN:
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
					{
						returnValue=atom_expr(_t);
						_t = retTree_;
						break;
					}
					default:
					{
						throw new NoViableAltException(_t);
					}
					 }
					retTree_ = _t;
					return returnValue;
				}
				
				/// <summary>
				/// Produces the value of a leaf or aggregate node. Constants go to constant, names
				/// go to evaluate, group elements go to groupID, and aggregates go to the count,
				/// sum, avg, min and max hooks.
				/// </summary>
				public  Item.MatheOperator  atom_expr(AST _t) {
					Item.MatheOperator returnValue = null;
					
					AST atom_expr_AST_in = _t;
					AST dist = null;
					AST avi = null;
					AST mini = null;
					AST maxi = null;
					AST gi = null;
					AST hi = null;
					Item.StringItem id = null;
					Item.MatheOperator o = null;
					
					if (_t == null)
					_t = ASTNULL;
					switch ( _t.Type ) {
					case INTEGER:
					case NULL:
					case UNICODE_LITERAL:
					case ASCII_LITERAL:
					case REAL:
					case HEX_LITERAL:
					{
						returnValue=constant(_t);
						_t = retTree_;
						break;
					}
					// A GROUP_FUNCTION wrapper evaluates exactly one child through atom_expr, so
					// that child must be an atom or an aggregate and not an arithmetic node.
					case GROUP_FUNCTION:
					{
						AST __t111 = _t;
						AST tmp35_AST_in = (AST)_t;
						match(_t,GROUP_FUNCTION);
						_t = _t.getFirstChild();
						returnValue=atom_expr(_t);
						_t = retTree_;
						_t = __t111;
						_t = _t.getNextSibling();
						break;
					}
					// A COUNT node's children are walked by count_function, which also accepts the
					// star form.
					case COUNT:
					{
						AST __t112 = _t;
						AST tmp36_AST_in = (AST)_t;
						match(_t,COUNT);
						_t = _t.getFirstChild();
						returnValue=count_function(_t);
						_t = retTree_;
						_t = __t112;
						_t = _t.getNextSibling();
						break;
					}
					// An aggregate node starts with an optional ALL or DISTINCT child, followed by
					// its operand. When neither is present, the lookahead cases leave _t on the
					// operand.
					case SUM:
					{
						AST __t113 = _t;
						AST tmp37_AST_in = (AST)_t;
						match(_t,SUM);
						_t = _t.getFirstChild();
						if (_t == null)
						_t = ASTNULL;
						switch ( _t.Type ) {
						case ALL:
						{
							AST tmp38_AST_in = (AST)_t;
							match(_t,ALL);
							_t = _t.getNextSibling();
							break;
						}
						case DISTINCT:
						{
							// Only DISTINCT is recorded, so ALL and a missing qualifier behave the
							// same.
							dist = (AST)_t;
							match(_t,DISTINCT);
							_t = _t.getNextSibling();
							break;
						}
						case SELECT_ITEM:
						case ASTERISK:
						case GROUP_FUNCTION:
						case GROUP_ELEMENT:
						case DISPLAY_COLUMN:
						case INTEGER:
						case NULL:
						case MINUS:
						case PLUS:
						case DIVIDE:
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
						case UNARY_MINUS:
						case UNARY_PLUS:
						{
							break;
						}
						default:
						{
							throw new NoViableAltException(_t);
						}
						 }
						// The operand may be any arithmetic expression. An ASTERISK at this point
						// is read by arith_expr as a multiplication with two children.
						o=arith_expr(_t);
						_t = retTree_;
						_t = __t113;
						_t = _t.getNextSibling();
						// For example, SUM(DISTINCT x) calls sum(false, x), while both SUM(ALL x)
						// and SUM(x) call sum(true, x).
						returnValue = (dist != null)?(sum(false,o)):(sum(true,o));
						break;
					}
					// AVG, MIN and MAX follow the same layout as SUM, and each uses its own
					// variable to record DISTINCT.
					case AVG:
					{
						AST __t116 = _t;
						AST tmp39_AST_in = (AST)_t;
						match(_t,AVG);
						_t = _t.getFirstChild();
						if (_t == null)
						_t = ASTNULL;
						switch ( _t.Type ) {
						case ALL:
						{
							AST tmp40_AST_in = (AST)_t;
							match(_t,ALL);
							_t = _t.getNextSibling();
							break;
						}
						case DISTINCT:
						{
							avi = (AST)_t;
							match(_t,DISTINCT);
							_t = _t.getNextSibling();
							break;
						}
						case SELECT_ITEM:
						case ASTERISK:
						case GROUP_FUNCTION:
						case GROUP_ELEMENT:
						case DISPLAY_COLUMN:
						case INTEGER:
						case NULL:
						case MINUS:
						case PLUS:
						case DIVIDE:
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
						case UNARY_MINUS:
						case UNARY_PLUS:
						{
							break;
						}
						default:
						{
							throw new NoViableAltException(_t);
						}
						 }
						o=arith_expr(_t);
						_t = retTree_;
						_t = __t116;
						_t = _t.getNextSibling();
						returnValue = (avi != null)?(avg(false,o)):(avg(true,o));
						break;
					}
					case MIN:
					{
						AST __t119 = _t;
						AST tmp41_AST_in = (AST)_t;
						match(_t,MIN);
						_t = _t.getFirstChild();
						if (_t == null)
						_t = ASTNULL;
						switch ( _t.Type ) {
						case ALL:
						{
							AST tmp42_AST_in = (AST)_t;
							match(_t,ALL);
							_t = _t.getNextSibling();
							break;
						}
						case DISTINCT:
						{
							mini = (AST)_t;
							match(_t,DISTINCT);
							_t = _t.getNextSibling();
							break;
						}
						case SELECT_ITEM:
						case ASTERISK:
						case GROUP_FUNCTION:
						case GROUP_ELEMENT:
						case DISPLAY_COLUMN:
						case INTEGER:
						case NULL:
						case MINUS:
						case PLUS:
						case DIVIDE:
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
						case UNARY_MINUS:
						case UNARY_PLUS:
						{
							break;
						}
						default:
						{
							throw new NoViableAltException(_t);
						}
						 }
						o=arith_expr(_t);
						_t = retTree_;
						_t = __t119;
						_t = _t.getNextSibling();
						returnValue = (mini != null)?(min(false,o)):(min(true,o));
						break;
					}
					case MAX:
				{
					AST __t122 = _t;
					AST tmp43_AST_in = (AST)_t;
					match(_t,MAX);
					_t = _t.getFirstChild();
					if (_t == null)
					_t = ASTNULL;
					switch ( _t.Type ) {
					case ALL:
					{
						AST tmp44_AST_in = (AST)_t;
						match(_t,ALL);
						_t = _t.getNextSibling();
						break;
					}
					case DISTINCT:
					{
						maxi = (AST)_t;
						match(_t,DISTINCT);
						_t = _t.getNextSibling();
						break;
					}
					case SELECT_ITEM:
					case ASTERISK:
					case GROUP_FUNCTION:
					case GROUP_ELEMENT:
					case DISPLAY_COLUMN:
					case INTEGER:
					case NULL:
					case MINUS:
					case PLUS:
					case DIVIDE:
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
					case UNARY_MINUS:
					case UNARY_PLUS:
					{
						break;
					}
					default:
					{
						throw new NoViableAltException(_t);
					}
					 }
					o=arith_expr(_t);
					_t = retTree_;
					_t = __t122;
					_t = _t.getNextSibling();
					returnValue = (maxi != null)?(max(false,o)):(max(true,o));
					break;
				}
				// A bare identifier is reduced to its string value and passed to evaluate.
				case NON_QUOTED_IDENTIFIER:
				case QUOTED_IDENTIFIER:
				{
					id=identifier(_t);
					_t = retTree_;
					returnValue=evaluate(id.stringValue());
					break;
				}
				// A DISPLAY_COLUMN node's children form a dotted three-part name, which
				// displayed_column evaluates.
				case DISPLAY_COLUMN:
				{
					AST __t124 = _t;
					AST tmp45_AST_in = (AST)_t;
					match(_t,DISPLAY_COLUMN);
					_t = _t.getFirstChild();
					returnValue=displayed_column(_t);
					_t = retTree_;
					_t = __t124;
					_t = _t.getNextSibling();
					break;
				}
				// A GROUP_ELEMENT is a leaf node, and only its text is passed to the groupID hook.
				case GROUP_ELEMENT:
				{
					gi = (AST)_t;
					match(_t,GROUP_ELEMENT);
					_t = _t.getNextSibling();
					returnValue=groupID(gi.getText());
					break;
				}
				// A SELECT_ITEM is a leaf node whose raw text is passed to evaluate, unlike
				// identifiers, which go through StringItem first.
				case SELECT_ITEM:
				{
					hi = (AST)_t;
					match(_t,SELECT_ITEM);
					_t = _t.getNextSibling();
					returnValue=evaluate(hi.getText());
					break;
				}
				default:
				{
					throw new NoViableAltException(_t);
				}
				 }
				retTree_ = _t;
				return returnValue;
			}
			
			/// <summary>
			/// Parses a literal token's text and wraps the result through the make hooks. String
			/// literals are passed on to string_literal.
			/// </summary>
			public  Item.MatheOperator  constant(AST _t) {
				Item.MatheOperator returnValue = null;
				
				AST constant_AST_in = _t;
				AST i = null;
				AST r = null;
				AST h = null;
				
				if (_t == null)
				_t = ASTNULL;
				switch ( _t.Type ) {
				case INTEGER:
				{
					i = (AST)_t;
					match(_t,INTEGER);
					_t = _t.getNextSibling();
					// Convert.ToInt32 throws FormatException for text that is not a number and
					// OverflowException for values outside the int range, for example 2147483648.
					returnValue=makeInt(System.Convert.ToInt32(i.getText()));
					break;
				}
				case REAL:
				{
					r = (AST)_t;
					match(_t,REAL);
					_t = _t.getNextSibling();
					// Parsing with the invariant culture always reads "." as the decimal point, so
					// "1.5" parses the same under every locale setting.
					returnValue=makeFloat(Single.Parse(r.getText(), System.Globalization.CultureInfo.InvariantCulture));
					break;
				}
				case NULL:
				{
					AST tmp46_AST_in = (AST)_t;
					match(_t,NULL);
					_t = _t.getNextSibling();
					returnValue=makeNull();
					break;
				}
				case UNICODE_LITERAL:
				case ASCII_LITERAL:
				{
					returnValue=string_literal(_t);
					_t = retTree_;
					break;
				}
				case HEX_LITERAL:
				{
					h = (AST)_t;
					match(_t,HEX_LITERAL);
					_t = _t.getNextSibling();
					// The first two characters of the text are skipped and the rest is read as
					// base 16, so a text such as 0x1F gives 31. Eight digits wrap around, so
					// FFFFFFFF gives -1, and more than eight digits throw OverflowException.
					returnValue=makeInt(System.Convert.ToInt32(h.getText().Substring(2),16));
					break;
				}
				default:
				{
					throw new NoViableAltException(_t);
				}
				 }
				retTree_ = _t;
				return returnValue;
			}
			
			/// <summary>
			/// Walks the children of a COUNT node. It accepts only a star, or ALL or DISTINCT
			/// followed by an operand; an operand without a qualifier throws NoViableAltException.
			/// </summary>
			public  Item.MatheOperator  count_function(AST _t) {
				Item.MatheOperator returnValue = null;
				
				AST count_function_AST_in = _t;
				Item.MatheOperator o = null;
				
				if (_t == null)
				_t = ASTNULL;
				switch ( _t.Type ) {
				// COUNT(*) has no operand, so null is passed as mo and an override of count has to
				// accept a null operand.
				case ASTERISK:
				{
					AST tmp47_AST_in = (AST)_t;
					match(_t,ASTERISK);
					_t = _t.getNextSibling();
					returnValue = count(true,null);
					break;
				}
				// COUNT(ALL x) calls count(true, x), and COUNT(DISTINCT x) calls count(false, x).
				case ALL:
				{
					AST tmp48_AST_in = (AST)_t;
					match(_t,ALL);
					_t = _t.getNextSibling();
					o=arith_expr(_t);
					_t = retTree_;
					returnValue = count(true,o);
					break;
				}
				case DISTINCT:
				{
					AST tmp49_AST_in = (AST)_t;
					match(_t,DISTINCT);
					_t = _t.getNextSibling();
					o=arith_expr(_t);
					_t = retTree_;
					returnValue = count(false,o);
					break;
				}
				default:
				{
					throw new NoViableAltException(_t);
				}
				 }
				retTree_ = _t;
				return returnValue;
			}
			
			/// <summary>
			/// Wraps a single identifier node in a StringItem. Other node types throw
			/// NoViableAltException.
			/// </summary>
			public  Item.StringItem  identifier(AST _t) {
				Item.StringItem returnValue = null;
				
				AST identifier_AST_in = _t;
				AST ni = null;
				AST qi = null;
				
				if (_t == null)
				_t = ASTNULL;
				switch ( _t.Type ) {
				case NON_QUOTED_IDENTIFIER:
				{
					ni = (AST)_t;
					match(_t,NON_QUOTED_IDENTIFIER);
					_t = _t.getNextSibling();
					returnValue = new Item.StringItem(ni.getText());
					break;
				}
				case QUOTED_IDENTIFIER:
				{
					qi = (AST)_t;
					match(_t,QUOTED_IDENTIFIER);
					_t = _t.getNextSibling();
					// Only quoted identifiers give StringItem a second argument, the characters
					// double quote, [ and ].
					returnValue = new Item.StringItem(qi.getText(),"\"[]");
					break;
				}
				default:
				{
					throw new NoViableAltException(_t);
				}
				 }
				retTree_ = _t;
				return returnValue;
			}
			
			/// <summary>
			/// Expects exactly the siblings identifier, DOT, identifier, DOT, identifier. If a DOT
			/// is missing, match throws, and a leading non-identifier node throws
			/// NoViableAltException.
			/// </summary>
			public  Item.MatheOperator  displayed_column(AST _t) {
				Item.MatheOperator returnValue = null;
				
				AST displayed_column_AST_in = _t;
				Item.StringItem t = null;
				Item.StringItem c = null;
				Item.StringItem d = null;
				
				t=identifier(_t);
				_t = retTree_;
				AST tmp50_AST_in = (AST)_t;
				match(_t,DOT);
				_t = _t.getNextSibling();
				c=identifier(_t);
				_t = retTree_;
				AST tmp51_AST_in = (AST)_t;
				match(_t,DOT);
				_t = _t.getNextSibling();
				d=identifier(_t);
				_t = retTree_;
				
				// The three parts are joined with ".", so the parts t1, c1 and d1 are passed to
				// evaluate as "t1.c1.d1".
				string value=t.stringValue()
				+"."
				+c.stringValue()
				+"."
				+d.stringValue();
				
				returnValue=evaluate(value);
				
				
				retTree_ = _t;
				return returnValue;
			}
			
			
			/// <summary>
			/// Token names indexed by type code, so tokenNames_[40] is the entry for EQ. Indices 0
			/// and 2 have no token and hold placeholder entries, which keep every later index lined
			/// up with its constant.
			/// </summary>
			public static readonly string[] tokenNames_ = new string[] {
				@"""<0>""",
				@"""EOF""",
				@"""<2>""",
				@"""NULL_TREE_LOOKAHEAD""",
				@"""SELECT_STATEMENT""",
				@"""SELECT_LIST""",
				@"""SELECT_ELEMENT""",
				@"""SELECT_EXPR""",
				@"""SELECT_ITEM""",
				@"""FROM_LIST""",
				@"""WHERE_CONDITION""",
				@"""SQL_IDENTIFIER""",
				@"""SQL_LITERAL""",
				@"""GROUP_FUNCTION""",
				@"""GROUP_CONDITION""",
				@"""GROUP_ELEMENT""",
				@"""ORDER_CONDITION""",
				@"""HAVING_CONDITION""",
				@"""TABLE_COLUMNS""",
				@"""DISPLAY_TABLE""",
				@"""DISPLAY_COLUMN""",
				@"""SEMICOLON""",
				@"""LPAREN""",
				@"""RPAREN""",
				@"""select""",
				@"""all""",
				@"""distinct""",
				@"""ASTERISK""",
				@"""COMMA""",
				@"""where""",
				@"""order""",
				@"""by""",
				@"""INTEGER""",
				@"""asc""",
				@"""desc""",
				@"""group""",
				@"""having""",
				@"""or""",
				@"""and""",
				@"""not""",
				@"""EQ""",
				@"""NE""",
				@"""LI""",
				@"""GT""",
				@"""LE""",
				@"""GE""",
				@"""is""",
				@"""null""",
				@"""like""",
				@"""escape""",
				@"""PLUS""",
				@"""MINUS""",
				@"""DIVIDE""",
				@"""from""",
				@"""DOT_STAR""",
				@"""DOT""",
				@"""count""",
				@"""avg""",
				@"""max""",
				@"""min""",
				@"""sum""",
				@"""as""",
				@"""UNICODE_LITERAL""",
				@"""ASCII_LITERAL""",
				@"""NON_QUOTED_IDENTIFIER""",
				@"""QUOTED_IDENTIFIER""",
				@"""REAL""",
				@"""HEX_LITERAL""",
				@"""any""",
				@"""close""",
				@"""column""",
				@"""is null""",
				@"""is not null""",
				@"""not like""",
				@"""uminus""",
				@"""uplus""",
				@"""COLON""",
				@"""WS""",
				@"""SINGLE_LINE_COMMENT""",
				@"""MULTI_LINE_COMMENT""",
				@"""LETTER""",
				@"""DIGIT""",
				@"""EXPONENT""",
				@"""NUMBER"""
			};
			
		}
	}
