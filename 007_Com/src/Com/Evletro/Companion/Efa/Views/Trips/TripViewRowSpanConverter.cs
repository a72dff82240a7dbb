using System;
using System.Globalization;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    /// <summary>
    /// Column span of a trip row's main layout: one column beside the ticket column while tickets
    /// are shown, all three columns otherwise.
    /// </summary>
    public class TripViewRowSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool showTickets && showTickets ? 1 : 3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
