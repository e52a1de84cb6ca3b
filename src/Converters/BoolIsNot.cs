/*
 * A one-way binding converter that returns the negation of a boolean source value.
 */
using System;
using System.Globalization;
using System.Text;
using readit.Model;
using Xamarin.Forms;


namespace readit.Converters
{
	public class BoolIsNot : IValueConverter
    {
        #region IValueConverter implementation

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only boolean targets are accepted, and any other target type throws before the value
            // is read.
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            // The value must be a boxed bool, otherwise the cast throws.
            return !(bool)value;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings through this converter cannot write back to the source.
            throw new NotSupportedException();
        }

        #endregion
    }
}
