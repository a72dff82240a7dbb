/*
 * Shows the user's active sharing rentals as one vertical stack: a loading indicator, an error
 * slot, a start-rental prompt and a scrolling list of rental rows. The constructor builds every
 * child view once, and callers then drive the tab through SetIsRefreshing and Update, which both
 * run their UI changes on the main thread. Update rebuilds the whole list from view models. It
 * then either shows an error assistant view or shows the start-rental prompt only when the list is
 * empty. Clicking any button on the error view clears the error slot.
 */
using Com.Evletro.Common.Extensions;
using Com.Evletro.Companion.ViewModels.ModeSharing;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    public class SharingActiveRentalTabView : ContentView
    {
        /// <summary>
        /// CreateInstance builds whatever type this static holds, so it must be this class or a
        /// subclass of it, or the cast fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(SharingActiveRentalTabView);

        ScrollView _activeRentalScrollView;
        StackLayout _activeRentalStacklayout;
        ContentView _errorContentView;
        public event EventHandler Refreshing;
        SharingStartRentalView _startRentalView;
        ActivityIndicator _activityIndicator;
        public static SharingActiveRentalTabView CreateInstance()
        {
            return (SharingActiveRentalTabView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        /// <summary>
        /// The three Init calls must run before SetContent, because SetContent adds those fields to
        /// the layout and would otherwise get null children.
        /// </summary>
        public SharingActiveRentalTabView()
        {
            InitErrorContentView();
            InitStartRentalView();
            InitActivityIndicator();
            SetContent();
        }

        private void InitStartRentalView()
        {
            _startRentalView = SharingStartRentalView.CreateInstance();
            _startRentalView.SetAutomationProperties("SharingActiveRentalTabView.View.SharingStartRentalView");
        }

        private void InitActivityIndicator()
        {
            _activityIndicator = new ActivityIndicator()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 30,
                HeightRequest = 30,
                IsRunning=true,
                IsVisible = false,
                Margin = EvletroThickness.Thickness(0, 10, 0, 10)
            };
            _activityIndicator.SetAutomationProperties("SharingActiveRentalTabView.View.ActivityIndicator");
        }

        public void InitErrorContentView()
        {
            _errorContentView = new ContentView();
        }

        private void SetContent()
        {
            StackLayout mainStackLayout = new StackLayout();
            // The order of Add calls sets the order on screen from top to bottom: indicator,
            // error, prompt, list.
            mainStackLayout.Children.Add(_activityIndicator);
            mainStackLayout.Children.Add(_errorContentView);
            mainStackLayout.Children.Add(_startRentalView);
            mainStackLayout.Children.Add(GetActiveRentalScrollView());
            Content = mainStackLayout;
        }

        /// <summary>
        /// The scroll view and its stack are kept in fields because Update later swaps the scroll
        /// view's content.
        /// </summary>
        private View GetActiveRentalScrollView()
        {
            _activeRentalScrollView = new ScrollView();
            _activeRentalStacklayout = new StackLayout();
            _activeRentalStacklayout.SetAutomationProperties("SharingHistoricRentalTabView.View.HistoricRentals");
            _activeRentalScrollView.Content = _activeRentalStacklayout;
            return _activeRentalScrollView;
        }

        public void SetIsRefreshing(Boolean isRefreshing)
        {
            if (_activityIndicator != null)
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    // Only visibility changes here, since the indicator was created with IsRunning
                    // already true.
                    _activityIndicator.IsVisible = isRefreshing;
                });
            }
        }

        public void Update(List<SharingActiveRentalViewModel> viewModels, ErrorAssistantParameters? errorParameters = null)
        {
            // A null list is ignored, so the previous rows, error and prompt state stay as they
            // were.
            if (viewModels != null)
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    // A new stack replaces the old one rather than being cleared, and each rental
                    // is followed by a separator, so two rentals give four children.
                    _activeRentalStacklayout = new StackLayout();

                    foreach (SharingActiveRentalViewModel sharingActiveRentalViewModel in viewModels)
                    {
                        SharingActiveRentalView sharingActiveRentalView = new SharingActiveRentalView();
                        sharingActiveRentalView.BindingContext = sharingActiveRentalViewModel;
                        _activeRentalStacklayout.Children.Add(sharingActiveRentalView);
						_activeRentalStacklayout.Children.Add(GetSeparator());
					}
     
                    _activeRentalScrollView.Content = _activeRentalStacklayout;

                    if (errorParameters.HasValue)
                    {
                        // The nullable wraps a value type, so the click action is set on this
                        // local copy, and that copy is what the error view is built from.
                        ErrorAssistantParameters errorPara = errorParameters.Value;
                        errorPara.AnyButtonClickedAction = () =>
                        {
                            SetErrorViewContent(null);
                        };

                        _errorContentView.Content = ErrorAssistant.GenerateErrorAssistantView(errorPara);
                        // The prompt stays hidden while an error shows, even when the list is
                        // empty.
                        _startRentalView.IsVisible = false;
                    }
                    else
                    {
                        // For example, zero view models shows the start-rental prompt, and one or
                        // more hides it.
                        if (viewModels.Count > 0)
                            _startRentalView.IsVisible = false;
                        else
                            _startRentalView.IsVisible = true;
                        SetErrorViewContent(null);
                    }
                });
            }
        }

        private BoxView GetSeparator()
        {
            BoxView separator = new BoxView();
            separator.HeightRequest = 1;
            separator.Color = Color.Gray;
            separator.Opacity = 0.2;
            separator.Margin = EvletroThickness.Thickness(8, 16, 8, 0);
            return separator;
        }

        /// <summary>
        /// Creates the error container if it is missing, then sets its content on the main thread,
        /// so it can be called from any thread.
        /// </summary>
        private void SetErrorViewContent(View view)
        {
            if (_errorContentView == null)
            {
                _errorContentView = new ContentView();
            }
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _errorContentView.Content = view;
            });
        }
    }
}
