/*
 * Builds a full-screen, dimmed overlay that covers its parent and swallows taps through an empty
 * tap recognizer. In its center sits a white card with a running spinner, a message label and a
 * cancel button. The view starts hidden, so callers must set IsVisible to show it. Pressing cancel
 * hides the overlay and then calls the OnCancel handler with the view. HideCancelButton and
 * ShowCancelButton toggle the button and replace that handler together, so a hidden button leaves
 * no handler behind, and UpdateText swaps the message and forces a new layout.
 */
using System;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    /// <summary>
    /// A progress indicator that blocks the user input with a tap gesture recognizer.
    /// Also contains a text and a cancel button that are displayed inside a centered grid.
    /// </summary>
    public class ProgressView : Grid
    {
        private Button _cancelButton = null;
        /// <summary>
        /// Null unless ShowCancelButton or the OnCancel setter assigns it; HideCancelButton clears
        /// it again.
        /// </summary>
        private ProgressViewCancelledHandler _onCancel;

        public event EventHandler<double> ViewSizeChanged;

        public ProgressViewCancelledHandler OnCancel { get => _onCancel; set => _onCancel = value; }

        private ActivityIndicator _indicator;
        private Label _label;

        /// <summary>
        /// Falls back to the localized "PleaseWait" text as the message.
        /// </summary>
        public ProgressView()
        {
            InitLayout();
            InitContent(I18n.I18n.Get("PleaseWait"));
        }

        public ProgressView(string text)
        {
            InitLayout();
            InitContent(text);
        }

        /// <summary>
        /// The outer 3x3 grid has 40-unit side columns and rows split 2:3:2, so the card in the
        /// center cell spans the middle three sevenths of the height: in a 700-unit tall view the
        /// card gets 300 units, with 200 above and 200 below.
        /// </summary>
        private void InitLayout()
        {
            ColumnSpacing = 0;
            RowSpacing = 0;
            ColumnDefinitions.Add(new ColumnDefinition() { Width = 40 });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = 40 });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
        }

        private void InitContent(string text)
        {
            // An empty tap recognizer makes the dimmed backdrop consume taps, so controls
            // underneath cannot be reached while the overlay is visible.
            GestureRecognizers.Add(new TapGestureRecognizer());
            this.SetAutomationProperties("View.ProgressView");
            BackgroundColor = Color.FromHex("#aa000000");
            var grid = new Grid
            {
                BackgroundColor = Color.White,
            };
            grid.SetValue(ColumnProperty, 1);
            grid.SetValue(RowProperty, 1);

            // The card has 20-unit padding on every side, a 50-unit spinner row, a star row that
            // gives the message all remaining height, and a 60-unit button row.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 20 });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 20 });
            grid.RowDefinitions.Add(new RowDefinition() { Height = 20 });
            grid.RowDefinitions.Add(new RowDefinition() { Height = 50 });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition() { Height = 60 });
            grid.RowDefinitions.Add(new RowDefinition() { Height = 20 });

            _indicator = new ActivityIndicator();
            _indicator.SetValue(ColumnProperty, 1);
            _indicator.SetValue(RowProperty, 1);
            _indicator.BackgroundColor = Color.White;
            _indicator.IsRunning = true;
            grid.Children.Add(_indicator);

            // label
            _label = new Label();
            _label.SetAutomationProperties("ProgressView.Label.Text");
            _label.Text = text;
            _label.TextColor = Color.FromHex("#222222");
            _label.BackgroundColor = Color.White;
            // The indexer throws if the app resources lack this key, and the cast requires the
            // stored value to be a double.
            _label.FontSize = (double)Application.Current.Resources["ProgressViewTextSize"];
            _label.HorizontalTextAlignment = TextAlignment.Center;
            _label.VerticalTextAlignment = TextAlignment.Start;
            _label.SetValue(ColumnProperty, 1);
            _label.SetValue(RowProperty, 2);
            grid.Children.Add(_label);

            _cancelButton = new Button();
            _cancelButton.Text = I18n.I18n.Get("Cancel");
            _cancelButton.TextColor = Color.White;
            // Prefers the optional PleaseWaitCancelButtonColor resource and falls back to
            // AccentColor, which then must exist.
            _cancelButton.BackgroundColor = Application.Current.Resources.ContainsKey("PleaseWaitCancelButtonColor")
                ? (Color)Application.Current.Resources["PleaseWaitCancelButtonColor"]
                : (Color)Application.Current.Resources["AccentColor"];
            _cancelButton.SetValue(ColumnProperty, 1);
            _cancelButton.SetValue(RowProperty, 3);
            _cancelButton.SetAutomationProperties("View.ProgressView.Button.Cancel");
            // A click always hides the overlay, even when no cancel handler is set.
            _cancelButton.Clicked += (a, b) => HideSelf();
            grid.Children.Add(_cancelButton);

            Children.Add(grid);
            IsVisible = false;
        }
        
        /// <summary>
        /// Visibility is cleared before the handler runs, so the handler sees the overlay already
        /// hidden.
        /// </summary>
        private void HideSelf()
        {            
            IsVisible = false;

            if (OnCancel != null)
            {
                OnCancel.Invoke(this);
            }
        }

        public void HideCancelButton()
        {
            // Marshalled to the main thread so background work can call it; the button and the
            // handler change together there.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _cancelButton.IsVisible = false;
                OnCancel = null;
            });
        }

        private void OnSizeChanged(object sender, double e)
        {
            if (ViewSizeChanged != null)
            {
                ViewSizeChanged(this, e);
            }
        }

        /// <summary>
        /// Unlike HideCancelButton, this does not marshal to the main thread; it shows the button
        /// and replaces any previous handler.
        /// </summary>
        public void ShowCancelButton(ProgressViewCancelledHandler onCancel)
        {         
            _cancelButton.IsVisible = true;
            OnCancel = onCancel;
        }

        public void UpdateText(string text)
        {
            _label.Text = text;
            // Forces a new layout so the star row is measured again when the message grows or
            // shrinks.
            ForceLayout();
        }
    }
}
