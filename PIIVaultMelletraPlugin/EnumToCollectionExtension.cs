/*
 * Provides a WPF markup extension that turns an enum type into its member labels, using each
 * Description attribute when present and the member name otherwise; EnumType must be set.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;

namespace PIIVaultMelletraPlugin
{
    public class EnumToCollectionExtension : MarkupExtension
    {
        public Type EnumType { get; set; }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (EnumType == null)
                throw new ArgumentNullException(nameof(EnumType));

            // The result is a deferred query, evaluated when the binding enumerates it.
            return from Enum enumValue in Enum.GetValues(EnumType)
                   select EnumToDescriptionOrString(enumValue);

        }
        private string EnumToDescriptionOrString(Enum value)
        {
            return value.GetType().GetField(value.ToString())
                        .GetCustomAttributes(typeof(DescriptionAttribute), false)
                        .Cast<DescriptionAttribute>()
                        .FirstOrDefault()?.Description ?? value.ToString();
        }
    }
}
