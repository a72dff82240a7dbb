using System;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Extensions;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views
{
    /// <summary>
    /// Proof that a ticket is shown live: the shop's current time and the time since the purchase
    /// count up every second, and a marker slides along the band, so a screenshot is easy to tell
    /// apart. Runs from Start until Stop.
    /// </summary>
    public class EvletroTicketingUpcountView : ContentView
    {
        private const double BAND_HEIGHT = 60;

        private readonly Label _clockLabel;
        private readonly Label _elapsedLabel;
        private readonly BoxView _marker;
        private long _startTime;
        private bool _running;
        private int _tick;

        public EvletroTicketingPurchasedTicket Order { get; set; }

        public static EvletroTicketingUpcountView CreateInstance()
        {
            return new EvletroTicketingUpcountView();
        }

        public EvletroTicketingUpcountView()
        {
            HeightRequest = BAND_HEIGHT;
            BackgroundColor = Application.Current != null && Application.Current.Resources.TryGetValue("PrimaryColor", out object color) && color is Color primary ? primary : Color.DarkBlue;

            _clockLabel = new Label { TextColor = Color.White, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center }
                .SetAutomationProperties("EvletroTicketingUpcountView.Label.Clock");
            _elapsedLabel = new Label { TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center }
                .SetAutomationProperties("EvletroTicketingUpcountView.Label.Elapsed");
            _marker = new BoxView { Color = Color.White, WidthRequest = 8, HeightRequest = 8, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End };

            var grid = new Grid { RowSpacing = 0 };
            var labels = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
            labels.Children.Add(_clockLabel);
            labels.Children.Add(_elapsedLabel);
            grid.Children.Add(labels);
            grid.Children.Add(_marker);
            Content = grid;
        }

        /// <summary>
        /// Counts from startTime (milliseconds on the tick scale, e.g. the purchase time).
        /// </summary>
        public void Start(long startTime)
        {
            _startTime = startTime;
            if (_running)
            {
                return;
            }
            _running = true;
            Update();
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (_running)
                {
                    Update();
                }
                return _running;
            });
        }

        public void Stop()
        {
            _running = false;
        }

        private void Update()
        {
            long now = EvletroTicketingManager.NowTimeStamp();
            _clockLabel.Text = I18n.I18n.TranslateNumbers(new DateTime(now * TimeSpan.TicksPerMillisecond).ToString("HH:mm:ss"));

            TimeSpan elapsed = TimeSpan.FromMilliseconds(Math.Max(0, now - _startTime));
            _elapsedLabel.Text = I18n.I18n.TranslateNumbers(((int)elapsed.TotalHours).ToString() + elapsed.ToString(@"\:mm\:ss"));

            // The marker moves a tenth of the width each second and starts over.
            _tick = (_tick + 1) % 10;
            _marker.TranslationX = Width > 0 ? (Width - _marker.WidthRequest) * _tick / 9.0 : 0;
        }
    }
}
