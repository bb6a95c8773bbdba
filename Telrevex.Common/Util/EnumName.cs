using System;
using System.Reflection;

namespace Telrevex.Util
{
    /// <summary>
    /// The declared name of an enum value. Enums that also carry alias names for their values (INFO = Info) print an
    /// arbitrary one of them with ToString; logs and descriptors write the name declared first, the original one.
    /// </summary>
    public static class EnumName
    {
        public static string Of(Enum value)
        {
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.GetValue(null).Equals(value))
                {
                    return field.Name;
                }
            }
            return value.ToString();
        }
    }
}
