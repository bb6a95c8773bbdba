/*
 * Defines the abstract base for single values (integers, reals, strings and nulls) that the engine
 * computes with, on top of the MatheOperator contract. Subclasses supply arithmetic, a type code,
 * evaluate and a three-way comparition. The six comparison operators here are all derived from the
 * sign comparition returns, so a subclass that gets comparition right gets all of them. Every
 * comparison except eq answers false when the other operand reports isNull, so a null never counts
 * as smaller, larger or unequal.
 */
namespace Parser.Item
{
	/// <summary>
	/// represent a unit data element
	/// </summary>
	abstract class DataItem : MatheOperator
	{
        // NOTE: Assume the other value's type is smaller than this.

        /// <param name="item">DataItem to compare to
        /// </param>
        /// <returns> 0 if equals, 1 if this larger than item, else -1
        /// </returns>
        public abstract int comparition(DataItem item);

		public abstract MatheOperator plus(MatheOperator m);

		public abstract MatheOperator minus(MatheOperator m);

		public abstract MatheOperator star(MatheOperator m);

		public abstract MatheOperator div(MatheOperator m);

		public abstract MatheOperator negate();

		public abstract int getItemType();

        public abstract DataItem evaluate();

        public virtual bool isNull()
        {
            return false;
        }

        public virtual bool eq(MatheOperator item)
        {
            // The operand is cast to DataItem, so passing a MatheOperator that is not one, such as
            // a DataVector, throws InvalidCastException.
            if( comparition( ( DataItem )item ) != 0 )
                return false;
            return true;
        }

        public virtual bool ne(MatheOperator item)
        {
            if( item.isNull() )
                return false; // SQL specific

            if( comparition( ( DataItem )item ) == 0 )
                return false;
            return true;
        }

        public virtual bool lt(MatheOperator item)
        {
            if( item.isNull() )
                return false; // SQL specific

            // Example: comparition returning -1 (this is smaller) skips this test, so lt is true;
            // a result of 0 or 1 gives false.
            if( comparition( ( DataItem )item ) >= 0 ) 
                return false;
            return true;
        }

        public virtual bool le(MatheOperator item)
        {
            if( item.isNull() )
                return false; // SQL specific

            if( comparition( ( DataItem )item ) > 0 )
                return false;
            return true;
        }

        public virtual bool gt(MatheOperator item)
        {
            if( item.isNull() )
                return false; // SQL specific

            if( comparition( ( DataItem )item ) <= 0 )
                return false;
            return true;
        }

        public virtual bool ge(MatheOperator item)
        {
            if( item.isNull() )
                return false; // SQL specific

            if( comparition( ( DataItem )item ) < 0 )
                return false;
            return true;
        }

        public virtual bool like(MatheOperator pattern, MatheOperator escape, bool wantMatch)
        {
            return false;
        }
    }
}
