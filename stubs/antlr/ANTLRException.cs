// Stands in for the ANTLR 2 C# runtime: the root of its exceptions.
using System;

namespace antlr
{
    [Serializable]
    public class ANTLRException : Exception
    {
        public ANTLRException(string message) : base(message) { }
    }
}
