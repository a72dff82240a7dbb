/*
 * Shows a tab listing past rentals, stacked as a loading indicator, a placeholder text and a
 * scrollable list. Callers drive the tab through SetIsRefreshing and Update, and both post their
 * UI changes to the main thread so they can be called from background work. Each Update replaces
 * the whole list with freshly built summary rows separated by thin lines, and shows the
 * placeholder only when the list is empty. The Refreshing event is declared for callers to
 * subscribe to.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.ViewModels.ModeSharing;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    public class SharingHistoricRentalTabView : ContentView
    {
        public static Type TEMPLATE_TYPE = typeof(SharingHistoricRentalTabView);
        public event EventHandler Refreshing;

        private ScrollView _historyScrollView;
        private StackLayout _historyStacklayout;
        private Label _historyListPlaceholder;
        private ActivityIndicator _activityIndicator;

        /// <summary>
        /// The indicator and placeholder must exist before SetContent adds them. SetContent calls
        /// GetHistoryScrollView again, so the fields end up referring to the scroll view from that
        /// second call, which is the one that gets shown.
        /// </summary>
        public SharingHistoricRentalTabView()
        {
            InitActivityIndicator();
            InitHistoryPlaceholder();
            GetHistoryScrollView();
            SetContent();
        }

        private void InitHistoryPlaceholder()
        {
            _historyListPlaceholder = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(16, 16, 16, 16),
                Text = I18n.Get("ModeSharing_HistoricRentals_Placeholder"),
            };
            _historyListPlaceholder.SetAutomationProperties("SharingHistoricRentalTabView.Label.HistoricRentalsPlaceholder");
        }

        private void InitActivityIndicator()
        {
            _activityIndicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                IsVisible = false,
                Margin = EvletroThickness.Thickness(0, 10, 0, 10),
            };
            _activityIndicator.SetAutomationProperties("SharingHistoricRentalTabView.View.ActivityIndicator");
        }
        private void SetContent()
        {
            var stackLayout = new StackLayout();
            stackLayout.Children.Add(_activityIndicator);
            stackLayout.Children.Add(_historyListPlaceholder);
            stackLayout.Children.Add(GetHistoryScrollView());
            Content = stackLayout;
        }

        /// <summary>
        /// Assigns both fields as a side effect, and Update later replaces the list's content
        /// inside this scroll view.
        /// </summary>
        private View GetHistoryScrollView()
        {
            _historyScrollView = new ScrollView();
            _historyStacklayout = new StackLayout();
            _historyStacklayout.SetAutomationProperties("SharingHistoricRentalTabView.View.HistoricRentals");
            _historyScrollView.Content = _historyStacklayout;
            return _historyScrollView;
        }

        public void SetIsRefreshing(bool isRefreshing)
        {
            // This does nothing until the history layout has been built, which the constructor
            // always does.
            if (_historyStacklayout != null)
                MainThreadHelper.InvokeOnMainThread(() => _activityIndicator.IsVisible = isRefreshing);
        }

        public void Update(List<SharingHistoricRentalSummaryViewModel> summaryViewModels)
        {
            // A null list is ignored and the current rows stay. An empty list clears the rows and
            // shows the placeholder.
            if (summaryViewModels != null)
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    // A new layout is built on each call instead of clearing the old one, and the
                    // scroll view's content is then swapped in one step.
                    _historyStacklayout = new StackLayout();
                    foreach (var item in summaryViewModels)
                    {
                        // Rows are created directly, so a replaced TEMPLATE_TYPE on the summary
                        // view does not affect this list.
                        var summary = new SharingHistoricRentalSummaryView();
                        summary.BindingContext = item;
                        _historyStacklayout.Children.Add(summary);
                        // Every row, including the last, is followed by a separator.
                        _historyStacklayout.Children.Add(GetSeparator());
                    }
                    _historyScrollView.Content = _historyStacklayout;
                    _historyListPlaceholder.IsVisible = summaryViewModels.Count == 0;
                });
            }
        }

        private BoxView GetSeparator()
        {
            // Draws a 1-unit gray line at 20% opacity with side insets.
            return new BoxView
            {
                HeightRequest = 1,
                Color = Color.Gray,
                Opacity = 0.2,
                Margin = EvletroThickness.Thickness(8, 16, 8, 0)
            };
        }

        /// <summary>
        /// Public and writable, so CreateInstance can return a subclass that has a parameterless
        /// constructor.
        /// </summary>
        public static SharingHistoricRentalTabView CreateInstance()
        {
            return (SharingHistoricRentalTabView)Activator.CreateInstance(TEMPLATE_TYPE);
        }
    }
}
