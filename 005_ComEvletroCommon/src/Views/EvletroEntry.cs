using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    /// <summary>
    /// Entry whose platform renderer shows a button that clears the text.
    /// </summary>
    public class EvletroEntry : Entry
    {
        public static readonly BindableProperty ClearTextIconProperty = BindableProperty.Create(nameof(ClearTextIcon), typeof(string), typeof(EvletroEntry), "toolbar_close");

        /// <summary>
        /// Name of the image on the clear button.
        /// </summary>
        public string ClearTextIcon
        {
            get { return (string)GetValue(ClearTextIconProperty); }
            set { SetValue(ClearTextIconProperty, value); }
        }
    }
}
