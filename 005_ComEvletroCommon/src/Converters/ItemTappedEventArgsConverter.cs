using System;
using System.Globalization;
using Xamarin.Forms;

namespace Com.Evletro.Common.Converters
{
    /// <summary>
    /// Turns a list's ItemTapped event into the tapped item, so a command gets the item itself.
    /// </summary>
    public class ItemTappedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as ItemTappedEventArgs)?.Item;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
