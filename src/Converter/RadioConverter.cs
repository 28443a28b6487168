/*
 * Lets a group of radio buttons share one bound value: a button is checked when its parameter
 * matches the value's text, ignoring case, and checking a button writes its parameter text back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuadaVel.Matrix.Converter
{
    public class RadioConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                          CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }
            string bValue = value.ToString();
            string pValue = parameter.ToString();
            // An enum value OverlayPhoto matches the parameter "overlayphoto"; a null value or
            // parameter leaves the button unchecked.
            return bValue.Equals(pValue, System.StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                // A null value or parameter gives null instead of a string.
                return null;
            }
            // Unchecking writes nothing, so only the button being checked writes its parameter
            // back to the source.
            if ((bool)value)
            {
                return parameter.ToString();
            }
            return Binding.DoNothing;
        }
    }
}
