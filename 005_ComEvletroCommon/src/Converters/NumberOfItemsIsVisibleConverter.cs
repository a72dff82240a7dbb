using System;
using System.Globalization;
using Xamarin.Forms;

namespace Com.Evletro.Common.Converters
{
    /// <summary>
    /// Visible (true) when a number of items is above zero, e.g. bound to "ItemsSource.Count".
    /// </summary>
    public class NumberOfItemsIsVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int count && count > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
