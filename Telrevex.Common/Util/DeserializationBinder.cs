/*
 * Resolves serialized type names during deserialization by matching only the simple assembly name,
 * the text before the first comma, against assemblies already loaded in the current AppDomain, so
 * version, culture and key token are ignored. The first loaded assembly with that name is asked
 * for the type. Null is returned when no assembly matches or the type is absent.
 */
using System;
using System.Runtime.Serialization;
using Telrevex.XmlPackageProcessor;
using System.Reflection;

namespace Telrevex.Util
{
    public class DeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = null;
            string[] an = assemblyName.Split(new Char[] { ',' });
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (an[0] == a.FullName.Split(new Char[] { ',' })[0])
                {
                    type = a.GetType(typeName);
                    break;
                }
            }
            return type;
        }
    }
}
