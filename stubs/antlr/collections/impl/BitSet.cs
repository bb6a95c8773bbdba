// Stands in for the ANTLR 2 C# runtime: the token-type set the generated parser tests lookahead against.
namespace antlr.collections.impl
{
    public class BitSet
    {
        private readonly long[] bits;

        public BitSet(long[] bits)
        {
            this.bits = bits;
        }

        public bool member(int el)
        {
            if (el < 0)
                return false;
            int word = el >> 6;
            return word < bits.Length && (bits[word] & (1L << (el & 63))) != 0;
        }
    }
}
