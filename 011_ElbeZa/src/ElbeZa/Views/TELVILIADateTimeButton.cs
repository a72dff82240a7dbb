/*
 * Shows either a "Now" label or a compact departure/arrival date and time, next to a clock icon.
 * Both views share grid cell (0,0) and are toggled with IsVisible. RefreshButtonContent reads the
 * global "DateTimeSetting" into _dts, then shows the date/time view when both date and time are
 * set, or shows "Now" otherwise. The date and time strings are rebuilt from _dts each time.
 * Tapping anywhere in the grid is handled by Button_Tapped.
 */
using System;
using Evletro.Companion.Views;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace ElbeZa.Views
{
    public class TELVILIADateTimeButton : Com.Evletro.Companion.Views.DateTimeButton
    {
        EvletroUnscaleableLabel _nowLabel;
        Grid _dateTimeView;
        EvletroUnscaleableLabel _date;
        EvletroUnscaleableLabel _time;
        EvletroUnscaleableLabel _departure;

        protected override void Init()
        {
            // This must run first because _dateTimeView is added to the grid below.
            InitDateTimeView();

            VerticalOptions = LayoutOptions.Start;
            HorizontalOptions = LayoutOptions.Start;

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(4, 4, 4, 4)
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            _nowLabel = new EvletroUnscaleableLabel()
            {
                Text = I18n.Get("Now"),
                FontSize = 20,
                Margin = EvletroThickness.Thickness(0, 0, 8, 0),
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["SecondaryColor"]
            };
            _nowLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            var img = new Image()
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Source = ImageHelper.GetImageSource("telvilia_circle_time", true),
                VerticalOptions = LayoutOptions.Center
            };

            grid.Children.Add(_nowLabel, 0, 0);
            // Added to the same cell as _nowLabel; the grid relies on only one of the two being
            // visible.
            grid.Children.Add(_dateTimeView, 0, 0);
            grid.Children.Add(img, 1, 0);

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Button_Tapped;
            grid.GestureRecognizers.Add(tapGestureRecognizer);

            Content = grid;
        }

        /// <summary>
        /// Lays out the departure label across both rows of column 0, with the date above the time
        /// in column 1. The view starts hidden until a setting is applied.
        /// </summary>
        private void InitDateTimeView()
        {
            _dateTimeView = new Grid
            {
                Margin = EvletroThickness.Thickness(0, 0, 2, 0),
            };
            _dateTimeView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            _dateTimeView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _dateTimeView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _dateTimeView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _dateTimeView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            _date = new EvletroUnscaleableLabel()
            {
                FontSize = 10,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["SecondaryColor"]
            };

            _time = new EvletroUnscaleableLabel()
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, -4, 0, 0),
                TextColor = (Color)Application.Current.Resources["SecondaryColor"]
            };

            _departure = new EvletroUnscaleableLabel()
            {
                FontSize = 10,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Text = I18n.Get("Departs").ToUpper(),
                Margin = EvletroThickness.Thickness(0, 0, 8, 0),
                TextColor = (Color)Application.Current.Resources["SecondaryColor"]
            };

            _dateTimeView.Children.Add(_departure, 0, 1, 0, 2);
            _dateTimeView.Children.Add(_date, 1, 0);
            _dateTimeView.Children.Add(_time, 1, 1);

            _dateTimeView.IsVisible = false;

        }

        /// <summary>
        /// Returns early if the labels have not been created yet. It sets the caption to "DEPARTS"
        /// or "ARRIVALS" and gives the view one accessible text built from caption, date and time,
        /// for example "DEPARTS 05/03/24 14:05".
        /// </summary>
        private void SetDateTimeVIew(bool isDepart)
        {
            if (_date == null || _time == null)
            {
                return;
            }

            _date.Text = GetDateString();
            _time.Text = GetTimeString();

            _dateTimeView.IsVisible = true;
            _departure.Text = isDepart ? I18n.Get("Departs").ToUpper() : I18n.Get("Arrivals").ToUpper();
            _dateTimeView.SetAutomationProperties(_departure.Text + " " + _date.Text + " " + _time.Text);
        }

        public override void RefreshButtonContent()
        {
            _dts = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");

            if (_dts != null && _dts.Date != null && _dts.Time != null)
            {
                if (_nowLabel != null)
                {
                    _nowLabel.IsVisible = false;
                }
                SetDateTimeVIew(_dts.IsDepart);
            }
            else
            {
                // This branch switches visibility on the main thread. The branch above sets
                // visibility on the calling thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _dateTimeView.IsVisible = false;
                    _nowLabel.IsVisible = true;
                });
            }
        }

        /// <summary>
        /// Returns "" unless both date and time are set. In "dd/MM/yy" the "/" is the culture's
        /// date separator, so a culture using "." gives "05.03.24".
        /// </summary>
        private string GetDateString()
        {
            var ret = "";

            var culture = I18n.CULTURE;

            if (_dts != null && _dts.Date != null && _dts.Time != null)
            {
                var dateTime = new DateTime(_dts.Date.Value.Year, _dts.Date.Value.Month, _dts.Date.Value.Day,
                                          _dts.Time.Value.Hours, _dts.Time.Value.Minutes, 0);

                ret = dateTime.ToString("dd/MM/yy", culture);
            }

            return ret;
        }

        private string GetTimeString()
        {
            var ret = "";

            var culture = I18n.CULTURE;

            if (_dts != null && _dts.Date != null && _dts.Time != null)
            {
                var dateTime = new DateTime(_dts.Date.Value.Year, _dts.Date.Value.Month, _dts.Date.Value.Day,
                                          _dts.Time.Value.Hours, _dts.Time.Value.Minutes, 0);

                // "t" is the culture's short time pattern, so the same time can show as "14:05" or
                // "2:05 PM"; seconds are always 0.
                ret = dateTime.ToString("t", culture);
            }

            return ret;
        }
    }
}
