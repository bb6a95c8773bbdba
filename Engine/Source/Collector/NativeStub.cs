using System;
using System.Runtime.InteropServices;

namespace Source.Collector
{
    class NativeStub
    {
        [DllImport("proxy.dll")]
        public static extern Int32 Execute(string name, string path);

        public static Int32 StubExecute(string name, string path)
        { 
            return Execute(name, path);
        }
    }
}
