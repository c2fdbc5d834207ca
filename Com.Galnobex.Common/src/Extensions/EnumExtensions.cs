using System;
using System.ComponentModel;
using System.Linq;

namespace Com.Galnobex.Common.Extensions;

public static class EnumExtensions
{
    public static bool IsSet(this Enum enm, Enum flag)
    {
    	return enm.HasFlag(flag);
    }
    
    /// <summary>
    /// Get the attached DescriptionAttribute of the Enum 
    /// </summary>
    public static string GetAttachedDescription(this Enum enm)
    {
        // Combined flag values or undefined numbers have no member of that name, so indexing [0]
        // throws.
        object[] memberInfo = enm.GetType().GetMember(enm.ToString())[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
        return (memberInfo.Length > 0) ? ((DescriptionAttribute)memberInfo[0]).Description : string.Empty;
    }
    
    /// <summary>
    /// Translate the enum value found in DescriptionAttribute back to Enum
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    public static T DescriptionToEnum<T>(this string self) where T : Enum
    {
        // The first member whose description matches wins; a blank input or no match throws.
        if (self.HasValue())
            foreach (Enum m in Enum.GetValues(typeof(T)).Cast<Enum>())
                if (GetAttachedDescription(m) == self)
                    return (T)(object)m; 
        throw new InvalidOperationException();
    }
    
}
