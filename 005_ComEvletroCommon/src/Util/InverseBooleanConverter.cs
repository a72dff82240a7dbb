/*
 * Xamarin.Forms binding converter that negates a boolean in both directions, so a view can bind to
 * the opposite of a flag.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util
{
    public class InverseBooleanConverter : IValueConverter
    {
        /// <summary>
        /// The cast is unchecked: a null or non-boolean value throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
