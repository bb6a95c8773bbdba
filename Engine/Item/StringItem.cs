/*
 * Wraps a text value for comparison and SQL LIKE matching; all arithmetic and negation throw
 * NotSupportedException. Ordering uses String.CompareTo, which is culture-sensitive, with its
 * result normalized to -1, 0 or 1. LIKE patterns are translated into an anchored regular
 * expression and matched against the stored text.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Parser.Item
{
    class StringItem : DataItem
    {
        private String value;

        public StringItem(String value)
        {
            this.value = value;
        }

        public StringItem(String value, String delim)
        {
            // Removes every occurrence of the delimiter characters by splitting on them and
            // joining the pieces, so "'abc'" with delimiter "'" gives "abc". Each character of
            // delim counts on its own.
            String[] words = value.Split(delim.ToCharArray());
            StringBuilder temp = new StringBuilder();
            for (int i = 0; i < words.Length; i++)
            {
                temp.Append(words[i]);
            }
            this.value = temp.ToString();
        }

        public override int getItemType()
        {
            return TypeInfo.STRING.getItemType();
        }

        public override int comparition(DataItem item)
        {
            // The operand is evaluated and must then be a StringItem; any other type fails the
            // cast.
            String other = ((StringItem)item.evaluate()).stringValue();
            int cmp = this.value.CompareTo(other);
            if (cmp == 0)
                return 0;
            if (cmp <= 0)
                return -1;
            return 1;
        }
        
        // SQL LIKE: % any run of characters, _ any one, the escape character makes the next one plain.
        public override bool like(MatheOperator item, MatheOperator literal, bool wantMatch)
        {
            // A NULL pattern matches nothing, and the result is false for both LIKE and NOT LIKE.
            if (item is NullItem)
                return false;
            String pattern = item.ToString();
            // Only the first character of the escape operand is used, and a missing escape
            // disables escaping.
            String escape = literal == null ? "" : literal.ToString();
            StringBuilder regex = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                // An escape character takes the following character literally and skips past it.
                // An escape in the last position has nothing to quote, so it falls to the branches
                // below. Example: the pattern a_c% becomes ^a.c.*$, which matches abcxyz.
                if (escape.Length > 0 && pattern[i] == escape[0] && i + 1 < pattern.Length)
                    regex.Append(Regex.Escape(pattern[++i].ToString()));
                else if (pattern[i] == '%')
                    regex.Append(".*");
                else if (pattern[i] == '_')
                    regex.Append('.');
                else
                    regex.Append(Regex.Escape(pattern[i].ToString()));
            }
            // Singleline lets . and .* match newlines too. Comparing with wantMatch turns the same
            // match into NOT LIKE when wantMatch is false.
            return Regex.IsMatch(this.value, regex.Append('$').ToString(), RegexOptions.Singleline) == wantMatch;
        }

        public override MatheOperator plus(MatheOperator item)
        {
            throw new NotSupportedException("can not add tow string");
        }

        public override MatheOperator minus(MatheOperator item)
        {
            throw new NotSupportedException("can not minus tow string");
        }

        public override MatheOperator star(MatheOperator item)
        {
            throw new NotSupportedException("can not multi tow string");
        }

        public override MatheOperator div(MatheOperator item)
        {
            throw new NotSupportedException("can not div tow string");
        }

        public override MatheOperator negate()
        {
            throw new NotSupportedException("string can not be negate");
        }
        
        public override DataItem evaluate()
        {
            return this;
        }
        
        public override String ToString()
        {
            return value;
        }
    
        public String stringValue()
        {
            return value;
        }

        public override bool Equals(Object obj)
        {
            StringItem thatItem = obj as StringItem;
            if (thatItem != null)
            {
                return this.eq(thatItem);
            }
            return false;
        }

        public override Int32 GetHashCode()
        {
            return this.stringValue().GetHashCode();
        }
    }
}
