/*
 * Limits binary deserialization of saved update lists to an allowed set of types. BindToType looks
 * up the named type in an assembly already loaded into the current domain, and IsSaved checks it
 * recursively through array elements and generic arguments. A type that is not found or not
 * allowed stops deserialization with a SerializationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telrevex.XmlPackageProcessor;
using System.Reflection;

namespace Telrevex.Util
{
    public class DeserializationBinder : SerializationBinder
    {
        /// <summary>The assemblies whose types the saved update lists hold.</summary>
        private static readonly string[] savedAssemblies = { "Telrevex.Common", "Tvsu.Client" };
        /// <summary>The framework collections that hold them.</summary>
        private static readonly Type[] savedCollections = { typeof(Hashtable), typeof(ArrayList), typeof(IDictionary), typeof(Dictionary<,>), typeof(KeyValuePair<,>) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = null;
            // Only the simple name before the first comma is compared, so version, culture and key
            // token are ignored, and the first loaded assembly with that name is searched.
            string[] an = assemblyName.Split(new Char[] { ',' });
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (an[0] == a.FullName.Split(new Char[] { ',' })[0])
                {
                    type = a.GetType(typeName);
                    break;
                }
            }
            if (type == null || !IsSaved(type))
            {
                throw new SerializationException("A saved file holds a type that is not saved there: " + typeName);
            }
            return type;
        }

        /// <summary>
        /// Whether the type is one that the saved update lists hold: the project's own, or a framework collection of them and its comparer.
        /// </summary>
        private static bool IsSaved(Type type)
        {
            if (type.IsArray)
            {
                return IsSaved(type.GetElementType());
            }
            // A closed generic needs every argument allowed before its open definition is checked.
            // For example, Dictionary<string, T> with T from Telrevex.Common passes, because
            // Dictionary<,> is listed.
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsSaved(argument))
                    {
                        return false;
                    }
                }
                type = type.GetGenericTypeDefinition();
            }
            Type baseType = type.BaseType;
            // Comparers pass by having a closed EqualityComparer<> as their base type, and their
            // generic arguments were already checked above.
            return type.IsPrimitive || type == typeof(string) || Array.IndexOf(savedCollections, type) >= 0
                || Array.IndexOf(savedAssemblies, type.Assembly.GetName().Name) >= 0
                || (baseType != null && baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(EqualityComparer<>));
        }
    }
}
