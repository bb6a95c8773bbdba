using System;
using System.Reflection;

namespace Source.Collector
{
    class RegularStub
    {
        private static Int32 RtlExecute(string assemblyPath, string path)
        {
            Assembly asm = Assembly.LoadFile(assemblyPath);
            Type[] types = asm.GetTypes();
            foreach (Type t in types)
            {
                MethodInfo[] mis = t.GetMethods();
                foreach (MethodInfo mi in mis)
                    if (mi.Name.Equals("Execute"))
                        if (mi.IsStatic)
                        {
                            if (((Int32)mi.Invoke(null, new object[] { path })) == 0)
                                break;
                        }
                        else
                            throw new NotImplementedException("Execute static method not be implemented");
            }
            return 0;
        }

        public static Int32 StubExecute(string assemblyPath, string path)
        {
            
            try
            {
                return RtlExecute(assemblyPath, path);
            }
            catch (NotImplementedException)
            {
                return -1;
            }
            catch (Exception)
            {
                return -2;
            }
        }
    }

}
