/*
 * Pairs a string value with an integer index, initially -1 and empty.
 */
namespace Evritra.TELREVEX.IA.IA
{
    public class IAAttribute
    {
        public int index;
        public string Value;

        public IAAttribute()
        {
            index = -1;
            Value = "";
        }
    }
}
