/*
 * Wraps a single-precision real value. Every binary operation first widens its operand to float
 * through convertType, so integers mix freely with reals. A null operand is returned unchanged as
 * the result, which makes null absorb arithmetic. Equality and ordering rest on float CompareTo.
 */
using System;

namespace Parser.Item
{
    class FloatItem : DataItem
    {
        private float value;
        public FloatItem(float value)
        {
            this.value = value;
        }

        // convert function, upper convert to lower

        private static float convertType(MatheOperator item)
        {
            float f;
            // IntegerItem values widen to float. Anything that is neither an integer nor a float,
            // such as a StringItem, fails the cast below with InvalidCastException.
            IntegerItem ii = item as IntegerItem;
            if(ii != null)
            {
                f = ii.intValue();
            }
            else
            {
                f = ((FloatItem)item).floatValue();
            }
            return f;
        }

        public override int comparition(DataItem item) 
        {
            float other = convertType(item);
            // Only the sign matters. For example, 2.5 against IntegerItem 3 compares 2.5 with 3.0
            // and gives a negative result.
            return value.CompareTo(other);
        }

        public override MatheOperator plus(MatheOperator item)
        {
            // A null operand is handed back as the result, so 1.5 + NULL is NULL.
            if (item.isNull())
                return item;
            return new FloatItem(this.value + (convertType(item)));
        }

        public override MatheOperator minus(MatheOperator item)
        {
            if (item.isNull())
                return item;
            return new FloatItem(this.value - (convertType(item)));
        }

        public override MatheOperator star(MatheOperator item)
        {
            if (item.isNull())
                return item;
            return new FloatItem(this.value * (convertType(item)));
        }

        public override MatheOperator div(MatheOperator item)
        {
            if (item.isNull())
                return item;
            // Float division by zero yields infinity or NaN rather than throwing.
            return new FloatItem(this.value / (convertType(item)));
        }

        public override MatheOperator negate()
        {
            return new FloatItem(-this.value);
        }

        public override DataItem evaluate()
        {
            return this;
        }

        public override int getItemType()
        {
            return TypeInfo.REAL.getItemType();
        }

        public float floatValue()
        {
            return value;
        }

        public override String ToString()
        {
            return value.ToString();
        }

        public override bool Equals(Object obj)
        {
            FloatItem thatItem = obj as FloatItem;
            if (thatItem != null)
            {
                // Goes through eq, so two FloatItems are Equal exactly when comparition reports 0.
                return this.eq(thatItem);
            }
            return false;
        }

        public override Int32 GetHashCode()
        {
            return floatValue().GetHashCode();
        }
    }
}
