/*
 * Value converter that negates a boolean in both directions, for bindings that need the opposite
 * of a flag.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace OneGateLoginView.Converters
{
    public class InverseBooleanConverter:IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            try
            {
                return !(bool)value;
            }
            catch
            {
                // A null or non-bool value makes the cast throw, and the converter then returns
                // true.
                return true;
            }
        }

       public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
       {
            // Negation is its own inverse, so converting back reuses Convert.
            return this.Convert(value,targetType,parameter,culture);
        }
    }
}
