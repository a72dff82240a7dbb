/*
 * Draws a tappable row with a clock icon and a label that reads departure or arrival followed by a
 * date and time. RefreshButtonContent chooses a DateTimeSetting from GlobalDataManager by Purpose,
 * stores it in _dts, and writes both the label text and the accessibility description from it.
 * Tapping pushes a DateTimePickerPage for the same Purpose. The label stays empty until
 * RefreshButtonContent runs. CreateInstance lets callers build whatever type TEMPLATE_TYPE names.
 */
using System;
using Xamarin.Forms;
using Com.Evletro.Common.I18n;
using SkiaSharp.Views.Forms;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Util.Helpers;
using static Com.Evletro.Companion.Template.Page.DateTimePickerPage;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Companion.Views
{
    public class DateTimeButton : ContentView
    {
        private Label _isDepartLabel;
        private Label _dateTimeLabel;

        /// <summary>
        /// The tap handler passes these bounds to the picker only for BookingFrom and BookingUntil.
        /// </summary>
        public DateTime MinTime;
        public DateTime MaxTime;

        /// <summary>
        /// Activator needs a public parameterless constructor on this type, and the cast in
        /// CreateInstance fails unless the type is DateTimeButton or derives from it.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(DateTimeButton);

        public static DateTimeButton CreateInstance()
        {
            return (DateTimeButton)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public Purpose Purpose { get; set; }

        /// <summary>
        /// This stays null until RefreshButtonContent runs, and GetIsDepartureText treats null as
        /// departure.
        /// </summary>
        protected DateTimeSetting _dts;

        public static readonly BindableProperty IsDepArrChoiceEnabledProperty =
                    BindableProperty.Create("IsDepArrChoiceEnabled", typeof(bool), typeof(DateTimeButton), true);
        public bool IsDepArrChoiceEnabled
        {
            get { return (bool)GetValue(IsDepArrChoiceEnabledProperty); }
            set { SetValue(IsDepArrChoiceEnabledProperty, value); }
        }

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(DateTimeButton), Color.Black, BindingMode.OneWay);
        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set
            {
                SetValue(TextColorProperty, value);
                OnPropertyChanged("TextColor");
            }
        }

        public DateTimeButton()
        {
            Init();
        }

        /// <summary>
        /// The base constructor calls Init, so an override runs before the derived constructor body
        /// and the derived field initialisers are not yet in place.
        /// </summary>
        protected virtual void Init()
        {
            BindingContext = this;
            TextColor = (Color)Application.Current.Resources["PrimaryTextColor"];

            Grid g = new Grid 
            {
                Padding = new Thickness(6, 10, 6, 10),
                BackgroundColor = Color.Transparent,
                ColumnSpacing = 6
            };
            // There is one auto-height row. The icon stays in the default column 0, which is
            // auto-sized, and the label goes in column 1, which takes the remaining width.
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            TapGestureRecognizer tapTGR = new TapGestureRecognizer();
            tapTGR.Tapped += Button_Tapped;
            g.GestureRecognizers.Add(tapTGR);

            Image imgIsDepart = new Image
            {
                HeightRequest = 16,
                WidthRequest = 16,
                Margin = EvletroThickness.Thickness(0, 2, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                Source = Com.Evletro.Common.Util.Helpers.ImageHelper.GetImageSource("toolbar_date_time")
            };
            imgIsDepart.SetAutomationProperties("View.DateTimeButton.Image.Clock");

            // The dedicated style is used when that resource key exists, otherwise
            // LabelMediumStyle.
            _dateTimeLabel = new Label
            {   
                Style = Application.Current.Resources.ContainsKey("DateTimeButtonLabelStyle") ? Application.Current.Resources["DateTimeButtonLabelStyle"] as Style : Application.Current.Resources["LabelMediumStyle"] as Style,
                LineBreakMode = LineBreakMode.WordWrap
                
            };
            _dateTimeLabel.SetAutomationProperties("View.DateTimeButton.Label.DateTime");
            _dateTimeLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor", BindingMode.Default));
            _dateTimeLabel.SetValue(Grid.ColumnProperty, 1);

            g.Children.Add(imgIsDepart);
            g.Children.Add(_dateTimeLabel);

            Content = g;
        }

        /// <summary>
        /// This property hides the base AutomationId instead of overriding it, so the label also
        /// gets value plus ".Label.DateTime" only when it is assigned through a DateTimeButton
        /// reference.
        /// </summary>
        public string AutomationId
        {
            get => base.AutomationId;
            set
            {
                this.SetAutomationProperties(value);
                if (_dateTimeLabel != null)
                {
                    _dateTimeLabel.SetAutomationProperties(value + ".Label.DateTime");
                }
            }
        }

        protected async void Button_Tapped(object sender, EventArgs e)
        {
            // Only the booking purposes pass MinTime and MaxTime on. Every other purpose opens the
            // picker with just Purpose, and in both cases the IsDepArrChoiceEnabled setting is
            // carried over.
            if (Purpose.Equals(Purpose.BookingFrom) || Purpose.Equals(Purpose.BookingUntil))
            {
                await Navigation.PushAsync(new DateTimePickerPage(Purpose, MinTime, MaxTime) { IsDepArrChoiceEnabled = this.IsDepArrChoiceEnabled });
            }
            else
            {
                await Navigation.PushAsync(new DateTimePickerPage(Purpose) { IsDepArrChoiceEnabled = this.IsDepArrChoiceEnabled });
            }
        }

        protected string GetIsDepartureText()
        {
            // Departure is the default when no setting has been loaded.
            bool isDepart = true;
            if (_dts != null)
            {
                isDepart = _dts.IsDepart;
            }

            string isDepartText = Common.I18n.I18n.Get("DateTime_IsDepart");
            if (!isDepart)
            {
                isDepartText = Common.I18n.I18n.Get("DateTime_IsArrival");
            }

            return isDepartText;
        }

        public virtual void RefreshButtonContent()
        {
            // BookingFrom and BookingUntil read "DateTimeSettingFrom" and "DateTimeSettingUntil",
            // and every other purpose reads "DateTimeSetting". Only the visible text goes through
            // TranslateNumbers.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                switch(Purpose)
                {
                    case Purpose.BookingFrom:
                        _dts = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSettingFrom");
                        break;

                    case Purpose.BookingUntil:
                        _dts = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSettingUntil");
                        break;                        

                    default:
                        _dts = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
                        break;
                }

                string isDepartText = GetIsDepartureText();
                string dateTimeText = DateTimeHelper.GetDateTimeString(_dts);
                _dateTimeLabel.Text = I18n.TranslateNumbers(isDepartText + " " + dateTimeText);


                // The template's "-isdep-" and "-datetime-" placeholders are filled with the same
                // untranslated texts that make up the visible label.
                string accMsgWD = Common.I18n.I18n.Get("Accessibility_Template_DateTimeButton").Replace("-isdep-", isDepartText).Replace("-datetime-", dateTimeText);
                this.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                this.SetAutomationProperties(AutomationId, accMsgWD, I18n.Get("Accessibility_TapToChangeHint"));
            });
        }
    }
}
