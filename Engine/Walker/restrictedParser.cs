/*
 * Token type codes for the SQL tree walker, plus two SqlWalker subclasses that walk the same
 * grammar but produce different results. TupleWalker evaluates expressions and WHERE conditions
 * against a single tuple, turning column references into that tuple's values and rejecting every
 * group function. TypeWalker walks the same expressions against MetaData and yields TypeInfo
 * values instead of data. groupby uses these types to type each grouping expression.
 */
namespace Parser.Walker {
 using System;
 using AST = antlr.collections.AST;
 using Util = Parser.Util;
 using Relative = Parser.Relative;
 using MetaData = Parser.Relative.MetaData;
 using SQLException = Parser.Relative.SQLException;
 using MatheOperator = Parser.Item.MatheOperator;
 using TypeInfo = Parser.Item.TypeInfo;
 
 
 /// <summary>
 /// Numeric codes for AST node and token types. TreeTailor compares node types against these, e.g.
 /// GROUP_FUNCTION and GROUP_ELEMENT.
 /// </summary>
 class SqlWalkerTokenTypes
{
	public const int EOF = 1;
 public const int NULL_TREE_LOOKAHEAD = 3;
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
}

 

 
/// <summary>
/// The tuple must be set, through the constructor or setTuple, before any evaluation. One instance
/// can be reused across tuples.
/// </summary>
class TupleWalker : SqlWalker
{
 
 private Relative.Tuple source;
 
 public TupleWalker()
 {
 }
 
 public TupleWalker(Relative.Tuple tup)
 {
  source = tup;
 }
 
 public void  setTuple(Relative.Tuple tup)
 {
  source = tup;
 }
 
 
 /// <summary>
 /// A single tuple has no group, so this hook and the other aggregate and group-ID hooks all throw
 /// SQLException.
 /// </summary>
 protected override MatheOperator count(bool all, MatheOperator expr)
 {
  throw new SQLException("Group function not allowed here");
 }
 
 protected override MatheOperator sum(bool all, MatheOperator expr)
 {
  throw new SQLException("Group function not allowed here");
 }
 
 protected override MatheOperator avg(bool all, MatheOperator expr)
 {
  throw new SQLException("Group function not allowed here");
 }
 
 protected override MatheOperator min(bool all, MatheOperator expr)
 {
  throw new SQLException("Group function not allowed here");
 }
 
 protected override MatheOperator max(bool all, MatheOperator expr)
 {
  throw new SQLException("Group function not allowed here");
 }
 
 protected override MatheOperator groupID(string gID)
 {
  throw new SQLException("Group function not allowed here");
 }
 
 /// <summary>
 /// Column references read the value from the current tuple.
 /// </summary>
 protected override MatheOperator evaluate(string column)
 {
  return source.getValue(column);
 }
 
 protected override MatheOperator makeInt(int i)
 {
  return new Parser.Item.IntegerItem(i);
 }
 
 protected override MatheOperator makeFloat(float f)
 {
  return new Parser.Item.FloatItem(f);
 }
 
 protected override MatheOperator makeNull()
 {
  return new Parser.Item.NullItem();
 }
 
 /// <summary>
 /// A non-null delimiter is kept with the string literal.
 /// </summary>
 protected override MatheOperator makeString(string text, string delim)
 {
  if (delim != null)
  {
   return new Parser.Item.StringItem(text, delim);
  }
  return new Parser.Item.StringItem(text);
 }
 
 /// <summary>
 /// The condition is the first child of the WHERE node.
 /// </summary>
 public  bool where(AST tree)
 {
  return logical_expr(tree.getFirstChild());
 }
}

/// <summary>
/// Computes the result type of an expression without touching any data. Literals map to their
/// TypeInfo, and columns map to the type stored in MetaData.
/// </summary>
class TypeWalker : SqlWalker
{
	private MetaData meta;
 
 public TypeWalker(MetaData meta)
 {
  this.meta = meta;
 }
 
 
 /// <summary>
 /// COUNT is always an integer, whatever its argument.
 /// </summary>
 protected override MatheOperator count(bool all, MatheOperator m)
 {
  return TypeInfo.INTEGER;
 }
 
 /// <summary>
 /// SUM, AVG, MIN and MAX keep their argument's type, e.g. SUM over a REAL column is REAL.
 /// </summary>
 protected override MatheOperator sum(bool all, MatheOperator m)
 {
  return m;
 }
 
 protected override MatheOperator avg(bool all, MatheOperator m)
 {
  return m;
 }
 
 protected override MatheOperator min(bool all, MatheOperator m)
 {
  return m;
 }
 
 protected override MatheOperator max(bool all, MatheOperator m)
 {
  return m;
 }
 
 protected override MatheOperator evaluate(string column)
 {
  // An unknown column name makes getColumnType throw SQLException. A type code outside the four
  // known ones gives UNDEF.
  switch (meta.getColumnType(column))
  {
   
   case Util.DataType.INTEGER: 
    return TypeInfo.INTEGER;
   
   case Util.DataType.REAL: 
    return TypeInfo.REAL;
   
   case Util.DataType.NULL: 
    return TypeInfo.NULL;
   
   case Util.DataType.STRING: 
    return TypeInfo.STRING;
   
   default: 
    return TypeInfo.UNDEF;
   
  }
 }
 
 protected override MatheOperator makeInt(int i)
 {
  return TypeInfo.INTEGER;
 }
 
 protected override MatheOperator makeFloat(float f)
 {
  return TypeInfo.REAL;
 }
 
 protected override MatheOperator makeNull()
 {
  return TypeInfo.NULL;
 }
 
 protected override MatheOperator makeString(string text, string delim)
 {
  return TypeInfo.STRING;
 }
}
}
