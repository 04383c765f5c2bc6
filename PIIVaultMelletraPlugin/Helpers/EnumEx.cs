/*
 * Maps text to an enum member, checking each field of T in turn and returning the first match; no
 * match throws ArgumentException.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace PIIVaultMelletraPlugin.Helpers
{
    public static class EnumEx
    {
        public static T GetValueFromDescription<T>(string description)
            where T : Enum
        {
            foreach (var field in typeof(T).GetFields())
            {
                // A member that has a Description attribute is matched only by that text, never by
                // its name; other members are matched by name.
                if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if (attribute.Description == description)
                        return (T)field.GetValue(null);
                }
                else
                {
                    if (field.Name == description)
                        return (T)field.GetValue(null);
                }
            }

            throw new ArgumentException("Not found.", nameof(description));
        }
    }
}
