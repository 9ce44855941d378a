/*
 * Returns the text of an enum value's DescriptionAttribute, or the member name when the value has
 * no field or no attribute; gives null when T is not an enum.
 */
using System;
using System.ComponentModel;

namespace PPK;

public static class EnumHelper
{
    public static string GetDescription<T>(this T enumValue) where T : struct, IConvertible
    {
        if (!typeof(T).IsEnum) return null;
        var field = enumValue.ToString();

        var member = enumValue.GetType().GetField(enumValue.ToString());
        if (member == null) return field;
        var attribs = member.GetCustomAttributes(typeof(DescriptionAttribute), true);
        if (attribs.Length > 0) field = ((DescriptionAttribute)attribs[0]).Description;

        return field;
    }
}
