/*
 * Declares what every engine operand supports: arithmetic that returns a new operand, SQL
 * comparisons, LIKE, a null test and an integer type code.
 */
namespace Parser.Item
{
    interface MatheOperator
    {
        MatheOperator plus(MatheOperator m);

        MatheOperator minus(MatheOperator m);

        MatheOperator star(MatheOperator m);

        MatheOperator div(MatheOperator m);

        MatheOperator negate(); // -item

        // = or == <> != > < >= <= 
        bool eq(MatheOperator item);

        bool ne(MatheOperator item);

        bool lt(MatheOperator item);

        bool le(MatheOperator item);

        bool gt(MatheOperator item);

        bool ge(MatheOperator item);

        /// <summary>
        /// wantMatch selects LIKE (true) or NOT LIKE (false) within one method.
        /// </summary>
        bool like(MatheOperator pattern, MatheOperator escape, bool wantMatch);

        bool isNull();

        int getItemType();
    }
}
