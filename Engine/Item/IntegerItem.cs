/*
 * Wraps a 32-bit integer value. Mixed operations hand off to FloatItem, so a real operand makes
 * the result real, while two integers stay integral. A null operand is returned unchanged as the
 * result. Ordering against a real is computed by the real side and then reversed.
 */
using System;

namespace Parser.Item
{
    class IntegerItem : DataItem
    {
        private int value;
        public IntegerItem(int value)
        {
            this.value = value;
        }

        public override int comparition(DataItem item)
        {
            if (item is FloatItem)
            {
                // Lets FloatItem compare in float and flips the sign. For 3 against 2.5, FloatItem
                // compares 2.5 with 3 and gets -1, which negates to 1.
                return -item.comparition(this);
            }
            int otherValue = ((IntegerItem)item).intValue();
            if (this.value == otherValue)
                return 0;
            if (this.value <= otherValue)
                return -1;
            return 1;
        }

        public override MatheOperator plus(MatheOperator item)
        {
            if (item.isNull())
                return item;
            FloatItem fi = item as FloatItem;
            if (fi != null)
            {
                // Addition commutes, so the float operand can simply add this integer to itself.
                return fi.plus(this);
            }
            int i = ((IntegerItem)item).intValue();
            // Integer overflow wraps silently in C#'s default unchecked context.
            return new IntegerItem(this.value + i);
        }

        public override MatheOperator minus(MatheOperator item)
        {
            if (item.isNull())
                return item;
            if (item is FloatItem)
            {
                // Subtraction does not commute, so this value is widened first: 5 - 1.5 becomes
                // FloatItem(5) - 1.5, which is 3.5.
                FloatItem fi = new FloatItem(this.value);
                return fi.minus(item);
            }
            int i = ((IntegerItem)item).intValue();
            return new IntegerItem(this.value - i);
        }


        public override MatheOperator star(MatheOperator item)
        {
            if (item.isNull())
                return item;
            FloatItem fi = item as FloatItem;
            if (fi != null)
            {
                return fi.star(this);
            }
            int i = ((IntegerItem)item).intValue();
            return new IntegerItem(this.value * i);
        }

        public override MatheOperator div(MatheOperator item)
        {
            if (item.isNull())
                return item;
            if (item is FloatItem)
            {
                FloatItem fi = new FloatItem(this.value);
                return fi.div(item);
            }
            else
            {
                int i = ((IntegerItem)item).intValue();
                // Integer division truncates toward zero, so 7 / 2 is 3 and -7 / 2 is -3. A zero
                // divisor throws DivideByZeroException.
                return new IntegerItem(this.value / i);
            }
        }

        public override MatheOperator negate()
        {
            return new IntegerItem(-this.value);
        }

        public override DataItem evaluate()
        {
            return this;
        }

        public override int getItemType()
        {
            return TypeInfo.INTEGER.getItemType();
        }

        public int intValue()
        {
            return value;
        }

        public override String ToString()
        {
            return value.ToString();
        }

        public override bool Equals(Object obj)
        {
            IntegerItem thatItem = obj as IntegerItem;
            if (thatItem != null)
            {
                // Only another IntegerItem can be Equal here, even though eq between 2 and
                // FloatItem 2.0 succeeds.
                return this.eq(thatItem);
            }
            return false;
        }

        public override Int32 GetHashCode()
        {
            return this.intValue().GetHashCode();
        }

    }
}
