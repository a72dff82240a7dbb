/*
 * Holds two two-way bindable colours and exposes a click event that is raised only through
 * InvokeClick, since the class attaches no gesture recognizer of its own.
 */
using System;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views
{
    public class PullHandlerView : View
    {
        /// <summary>
        /// Defaults to a red fill and a white foreground.
        /// </summary>
        public static readonly BindableProperty FillColorProperty =
            BindableProperty.Create("FillColor", typeof(Color), typeof(PullHandlerView), Xamarin.Forms.Color.Red, BindingMode.TwoWay);

        public static readonly BindableProperty ForegroundColorProperty =
            BindableProperty.Create("ForegroundColor", typeof(Color), typeof(PullHandlerView), Xamarin.Forms.Color.White, BindingMode.TwoWay);


        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set
            {
                SetValue(FillColorProperty, value);
                // The explicit notification fires even when SetValue sees no change.
                OnPropertyChanged("FillColor");
            }
        }

        public Color ForegroundColor
        {
            get => (Color)GetValue(ForegroundColorProperty);
            set
            {
                SetValue(ForegroundColorProperty, value);
                OnPropertyChanged("ForegroundColor");
            }
        }

        public event EventHandler OnClick;

        public PullHandlerView()
        {
            // Hidden from screen readers from construction onwards.
            SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
        }

        public void InvokeClick()
        {
            // Sends this view and a new EventArgs; with no subscribers, nothing happens.
            OnClick?.Invoke(this, new EventArgs());
        }
    }
}
