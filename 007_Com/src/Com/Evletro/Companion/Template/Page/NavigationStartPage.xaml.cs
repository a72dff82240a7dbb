/*
 * Builds the start screen for guided navigation. It switches between an input form (origin,
 * optional via, destination and a start button) and a summary of a navigation already running,
 * with navigation settings always placed below either one. Values move between pages through
 * GlobalDataManager keys: OnNavigatedTo reads and removes what the stop finder, the detail page or
 * another caller left there. UpdateStateAndViews then picks a view from the stored current
 * parameters and fills it from the controller's Origin, Destination and ViaPoints. The controller
 * reports back through OnCommandTriggered. Starting or resuming pushes a NavigationDetailPage, and
 * quitting clears the stored navigation and rebuilds the form.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Navigation;
using Com.Evletro.Common.Navigation.Observer;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using static Com.Evletro.Common.Util.Keys;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Views.Settings;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Util;
using Com.Evletro.Companion.Views;
using Evletro.Companion.Controller.Page;
using Evletro.Companion.Tutorials;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Com.Evletro.Companion.Views.OdvInputView;
using I18n = Com.Evletro.Common.I18n;

namespace Com.Evletro.Companion.Template.Page
{
	public partial class NavigationStartPage : EvletroAnchorPage, PageControllerListener
	{
		/// <summary>
		/// Chooses which of the two views UpdateNavigationViews builds. Only
		/// UpdateCurrentNavigationState sets it, from whether current navigation parameters are
		/// stored globally.
		/// </summary>
		public enum NavigationState { NavigationNotStarted, NavigationStarted };

		/// <summary>
		/// Start button of the default form. UpdateGuideMeButton only changes its opacity, so it
		/// reacts to taps whether or not origin and destination are set.
		/// </summary>
		private EvletroButton _guideMeButton;
		/// <summary>
		/// Spinner view shown in the origin slot while the controller has no origin. It is rebuilt
		/// with each default form.
		/// </summary>
		private View _originActivityIndicator;
		/// <summary>
		/// Destination field. Its text comes from the controller's Destination through
		/// SetDestinationContent, never from typing, since a tap opens the stop finder.
		/// </summary>
		private OdvInputView _destinationInput;
		private Xamarin.Forms.Label _originLabel;
		/// <summary>
		/// Host for the origin slot. SetOriginContent swaps its content among the origin label, the
		/// spinner and the current-position prompt.
		/// </summary>
		private ContentView _originContentView;
		/// <summary>
		/// Holds Origin, Destination and the via lists and runs location tracking. This page reads
		/// and writes those values directly.
		/// </summary>
		private NavigationStartPageController _pageController;
		private StackLayout _pageLayout;
		/// <summary>
		/// First child of the page layout. Each UpdateNavigationViews call replaces its content
		/// with a freshly built default or active view.
		/// </summary>
		private ContentView _navigationStateView;

		private NavigationState _navigationState;

		//Fields to support via functionality
		private Xamarin.Forms.Label _viaDescription;
		/// <summary>
		/// Hidden unless the controller has at least one via point. Only the first via point's name
		/// is ever shown in it.
		/// </summary>
		private OdvInputView _viaInput;

        /// <summary>
        /// Snapshot of the running navigation, read from GlobalDataManager. It is null when no
        /// navigation runs, and its presence alone makes the state NavigationStarted.
        /// </summary>
        private CurrentNavigationParameters _currentNavigationParameters;
        /// <summary>
        /// Saved controller state of the detail page. It is refreshed only on return from
        /// NavigationDetailPage, cleared when new route data arrives, and handed back on resume.
        /// </summary>
        private NavigationControllerState? _currentControllerState;

		public NavigationStartPage()
		{
			InitializeComponent();

			// The location manager is built with its provider here and owned by the controller
			// from then on.
			var locationManager = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
			// The listener is set in the initializer so every command the controller raises
			// reaches OnCommandTriggered from the start.
			_pageController = new NavigationStartPageController(null, locationManager){ControllerListener = this};
		}

		/// <summary>
		/// The state view starts empty. It gets content only when UpdateStateAndViews runs, which
		/// happens in OnNavigatedTo and after quitting.
		/// </summary>
		protected override View CreatePageLayout()
		{
			_pageLayout = new StackLayout();
			_pageLayout.BackgroundColor = Color.White;
			_pageLayout.VerticalOptions = LayoutOptions.FillAndExpand;

			_navigationStateView = new ContentView();
			_pageLayout.Children.Add(_navigationStateView);

			//Setting view is always at the bottom
            _pageLayout.Children.Add(GetSettingsView());
            return _pageLayout;
		}
		/// <summary>
		/// Each call builds a new form and reassigns the origin, via, destination and button
		/// fields. The Set...Content methods write into whatever this last built, so they must run
		/// after it, as UpdateNavigationViews does. Children are stacked in this order: origin
		/// caption, origin slot, via caption and field, destination caption and field, start
		/// button.
		/// </summary>
		private View GetDefaultNavigationView()
		{
			var view = new StackLayout();
			view.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
			view.Padding = new Thickness(0, 16, 0, 0);

			view.SetAutomationProperties("View.DefaultNavigationView");

			var originDescription = new Xamarin.Forms.Label()
			{ 
				Text = I18n.I18n.Get("Navigation_OriginInputLabel"),
				TextColor = BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
				Margin = EvletroThickness.Thickness(16, 8, 16, 8),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style
			};

			originDescription.SetAutomationProperties("View.DefaultNavigationView.Label.OriginDescription");

			_originContentView = new ContentView()
			{
				Padding = new Thickness(16, 0, 0, 0)
			};

			_originContentView.SetAutomationProperties("View.DefaultNavigationView.View.OriginContent");

			// Kept in a field so SetOriginContent can put the same spinner back each time the
			// origin is still unknown.
			_originActivityIndicator = GetAcitvityIndicatorView();
			_originActivityIndicator.SetAutomationProperties("View.DefaultNavigationView.View.ActivityIndicator");

			_originLabel = new Xamarin.Forms.Label()
			{
				TextColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
				Margin = EvletroThickness.Thickness(16, 8, 16, 8),
				Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Xamarin.Forms.Style
			};

			_originLabel.SetAutomationProperties("View.DefaultNavigationView.Label.Origin");

			_viaDescription = new Xamarin.Forms.Label()
			{
                Text = I18n.I18n.Get("Navigation_ViaInputLabel"),
                TextColor = BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
				Margin = EvletroThickness.Thickness(16, 24, 16, 8),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
				HorizontalOptions = LayoutOptions.Start,
				IsVisible = false
			};

			_viaDescription.SetAutomationProperties("View.DefaultNavigationView.Label.ViaDescription");

			// Built hidden. SetViaContent turns both this field and its caption on or off
			// together.
			_viaInput = new OdvInputView(OdvInputType.Destination)
			{
				BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"],
				Margin = EvletroThickness.Thickness(32, 8, 16, 8),
				HintText = I18n.I18n.Get("Via_Input_Hint"),
				CurrentPositionImageVisible = false,
				IsVisible = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			_viaInput.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			_viaInput.SetAutomationProperties("View.DefaultNavigationView.Label.Via");

			// Opens the stop finder in via mode. The chosen via points come back under
			// USAGETYPE_VIA, which OnNavigatedTo consumes when the stop finder closes. The second
			// argument enables animation only on iOS.
			_viaInput.OnClick += (s, e) =>
			{
				Navigation.PushAsync(new StopFinderPage(StopFinderPageController.USAGETYPE_VIA), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);
			};
			var destinationDescription = new Xamarin.Forms.Label()
			{
				Text = I18n.I18n.Get("Navigation_DestintationInputLabel"),
				TextColor = BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
				Margin = EvletroThickness.Thickness(16, 24, 16, 8),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			destinationDescription.SetAutomationProperties("View.DefaultNavigationView.Label.DestinationDescription");

			_destinationInput = new OdvInputView(OdvInputType.Destination)
			{
				BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"],
				Margin = EvletroThickness.Thickness(32, 8, 16, 24),
				HintText = I18n.I18n.Get("Destination_Input_Hint"),
				CurrentPositionImageVisible = false,
				IsVisible = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			_destinationInput.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			_destinationInput.SetAutomationProperties("View.DefaultNavigationView.Label.Destination");

			// Same round trip as the via field, but the result is read back under
			// USAGETYPE_DESTINATION.
			_destinationInput.OnClick += (s, e) =>
			{
				Navigation.PushAsync(new StopFinderPage(StopFinderPageController.USAGETYPE_DESTINATION), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);
			};

			// A tap goes to NavigationStart_Tapped, which either restarts a stored trip or asks
			// the controller for a new one.
			_guideMeButton = GetButtonView("navigation_start", I18n.I18n.Get("Navigation_GuideMe"), NavigationStart_Tapped);

			view.Children.Add(originDescription);
			view.Children.Add(_originContentView);
			view.Children.Add(_viaDescription);
			view.Children.Add(_viaInput);
            view.Children.Add(destinationDescription);
			view.Children.Add(_destinationInput);
			view.Children.Add(_guideMeButton);

			return view;
		}
		/// <summary>
		/// Has three outcomes. With the error flag it shows the tappable current-position prompt.
		/// Otherwise it shows the origin's full name when the controller has an origin, or the
		/// spinner when it does not. The button opacity is recomputed at the end because origin
		/// readiness feeds into it.
		/// </summary>
		private void SetOriginContent(bool handlePositionError = false)
		{
			if (handlePositionError)
			{
				_originContentView.Content = GetCurrentPositionView();
			}
			else
			{
				if (_pageController.Origin != null)
				{
					_originLabel.Text = _pageController.Origin.FullName;
					_originContentView.Content = _originLabel;
				}
				else
				{
					_originContentView.Content = _originActivityIndicator;
				}
			}

			UpdateGuideMeButton();
		}
		/// <summary>
		/// Builds the prompt shown after a position error: a text column and a 20x20 icon column,
		/// both auto-sized, in one row.
		/// </summary>
		private View GetCurrentPositionView()
		{	
			var grid = new Grid();
			grid.RowDefinitions.Add(
				new RowDefinition
				{
					Height = GridLength.Auto
				}
			);

			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{
					Width = GridLength.Auto
				}
			);

			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{
					Width = GridLength.Auto
				}
			);

			grid.SetAutomationProperties("View.CurrentPositionView");

			var label = new Xamarin.Forms.Label()
			{
				Margin = EvletroThickness.Thickness(16, 8, 16, 8),
				TextColor = BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
				Text = I18n.I18n.Get("Navigation_GetCurrentPosition"),
				Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Xamarin.Forms.Style
			};

			label.SetAutomationProperties("View.CurrentPositionView.Label.Description");

			var image = new Image()
			{
				HeightRequest = 20,
				WidthRequest = 20,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Source = ImageHelper.GetImageSource("toolbar_current_position", true)
			};

			image.SetAutomationProperties("View.CurrentPositionView.Icon.CurrentPosition");
			grid.Children.Add(label, 0, 0);
			grid.Children.Add(image, 1, 0);

			var gesture = new TapGestureRecognizer();
			// Tapping re-runs SetOriginContent without the error flag, which replaces this prompt
			// with the origin label or the spinner, depending on the controller's origin.
			gesture.Tapped += (s, e) =>
			{
				SetOriginContent();
			};

			grid.GestureRecognizers.Add(gesture);
			return grid;
		}
		/// <summary>
		/// Writes an empty string when there is no destination, so a previously chosen name does
		/// not linger after a reset.
		/// </summary>
		private void SetDestinationContent()
		{
			if (_pageController.Destination != null)
			{
				_destinationInput.Text = _pageController.Destination.FullName;
			}
			else
			{
				_destinationInput.Text = "";
			}
		}
		/// <summary>
		/// A null or empty list hides both the caption and the field. Otherwise both are shown with
		/// the first via point's name, even when the list holds several. The changes are posted to
		/// the main thread through MainThreadHelper.
		/// </summary>
		private void SetViaContent()
		{
			if (_pageController.ViaPoints != null && _pageController.ViaPoints.Count > 0)
			{
				MainThreadHelper.InvokeOnMainThread(() =>
				{
					_viaDescription.IsVisible = true;
					_viaInput.IsVisible = true;

					_viaInput.Text = _pageController.ViaPoints[0].Point.FullName;
				});
			}
			else
			{
				MainThreadHelper.InvokeOnMainThread(() =>
				{
					_viaDescription.IsVisible = false;
					_viaInput.IsVisible = false;
				});
			}
		}

		/// <summary>
		/// Needs _currentNavigationParameters to be set, because the description grid reads its
		/// trip and destination directly. The restart button resumes through
		/// NavigationResume_Tapped, and the quit button ends the navigation.
		/// </summary>
		private View GetActiveNavigationView()
		{
			var view = new StackLayout();
			view.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];

			view.SetAutomationProperties("View.ActiveNavigation");

			var description = GetActiveNavigationDescriptionView();
			var button = GetButtonView("navigation_start", I18n.I18n.Get("Navigation_GuideMeRestart"), NavigationResume_Tapped);
			var quitButton = GetButtonView("navigation_quit", I18n.I18n.Get("Navigation_Quit"), NavigationQuit_Tapped);

			view.Children.Add(description);
			view.Children.Add(button);
			view.Children.Add(quitButton);

			return view;
		}
		/// <summary>
		/// The grid has four auto rows and three columns, with a star column in the middle taking
		/// the leftover width. Row 0 holds the heading, row 1 the origin and departure time, row 2
		/// the vias when there are any, and row 3 the destination and arrival time.
		/// </summary>
		private View GetActiveNavigationDescriptionView()
		{
			var grid = new Grid();
			grid.RowDefinitions.Add(
				new RowDefinition
				{
					Height = GridLength.Auto
				}
			);

			grid.RowDefinitions.Add(
				new RowDefinition
				{
					Height = GridLength.Auto
				}
			);

			grid.RowDefinitions.Add(
				new RowDefinition
				{
					Height = GridLength.Auto
				}
			);

			grid.RowDefinitions.Add(
				new RowDefinition
				{
					Height = GridLength.Auto
				}
			);

			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{
					Width = GridLength.Auto
				}
			);

			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{
					Width = GridLength.Star
				}
			);

			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{
					Width = GridLength.Auto
				}
			);

			grid.SetAutomationProperties("View.ActiveNavigationDescription");

			var description = new Xamarin.Forms.Label()
			{
                Text = I18n.I18n.Get("Navigation_CurrentActiveNavigation"),
                TextColor = BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
				Margin = EvletroThickness.Thickness(16, 8, 16, 8),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.WordWrap,
				Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			description.SetAutomationProperties("View.ActiveNavigationDescription.Label.ActiveNavigation");

			var fromDescription = new Xamarin.Forms.Label()
			{
				Text = I18n.I18n.Get("Navigation_ActiveNavigation_From"),
				TextColor = BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
				Margin = EvletroThickness.Thickness(32, 8, 16, 8),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.WordWrap,
				Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			fromDescription.SetAutomationProperties("View.ActiveNavigationDescription.Label.FromDescription");

			var from = new Xamarin.Forms.Label()
			{
				Text = _currentNavigationParameters.CurrentTrip.Origin.FullName,
				TextColor = BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
				Margin = EvletroThickness.Thickness(0, 8, 16, 8),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.WordWrap,
				Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			from.SetAutomationProperties("View.ActiveNavigationDescription.Label.From");

			// Shows the realtime departure stamp of the stored trip, formatted by DateTimeHelper.
			var fromTime = new Xamarin.Forms.Label()
			{
				Text = DateTimeHelper.GetTimeString(_currentNavigationParameters.CurrentTrip.RealtimeDepartureStamp, true),
				TextColor = BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
				Margin = EvletroThickness.Thickness(8, 8, 32, 8),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.WordWrap,
				Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			fromTime.SetAutomationProperties("View.ActiveNavigationDescription.Label.FromTime");

			var toDescription = new Xamarin.Forms.Label()
			{
                Text = I18n.I18n.Get("Navigation_ActiveNavigation_To"),
                TextColor = BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
				Margin = EvletroThickness.Thickness(32, 8, 16, 8),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.WordWrap,
				Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			toDescription.SetAutomationProperties("View.ActiveNavigationDescription.Label.ToDescription");

			var to = new Xamarin.Forms.Label()
			{
				Text = _currentNavigationParameters.Destination.FullName,
				TextColor = BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
				Margin = EvletroThickness.Thickness(0, 8, 16, 8),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.WordWrap,
				Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			to.SetAutomationProperties("View.ActiveNavigationDescription.Label.To");

			// Uses the trip's realtime arrival stamp, while the name beside it comes from the
			// parameters' Destination rather than from the trip.
			var toTime = new Xamarin.Forms.Label()
			{
				Text = DateTimeHelper.GetTimeString(_currentNavigationParameters.CurrentTrip.RealtimeArrivalStamp, true),
				TextColor = BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
				Margin = EvletroThickness.Thickness(8, 8, 32, 8),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.WordWrap,
				Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			toTime.SetAutomationProperties("View.ActiveNavigationDescription.Label.ToTime");

			// The left/right/top/bottom overload spans columns 0 to 2 of row 0, so the heading
			// crosses all three columns.
			grid.Children.Add(description, 0, 3, 0, 1);

			grid.Children.Add(fromDescription, 0, 1);
			grid.Children.Add(from, 1, 1);
			grid.Children.Add(fromTime, 2, 1);

			grid.Children.Add(toDescription, 0, 3);
			grid.Children.Add(to, 1, 3);
			grid.Children.Add(toTime, 2, 3);

			// A null list makes the comparison false as well as an empty one, so row 2 then gets
			// no children.
			if (_currentNavigationParameters.SuccessiveDestinations?.Count > 0)
			{
				var viaDescription = new Xamarin.Forms.Label()
				{
                    Text = I18n.I18n.Get("Navigation_ActiveNavigation_Via"),
                    TextColor = BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
					Margin = EvletroThickness.Thickness(32, 8, 16, 8),
					MaxLines = 1,
					LineBreakMode = LineBreakMode.WordWrap,
					Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center
				};

				viaDescription.SetAutomationProperties("View.ActiveNavigationDescription.Label.ViaDescription");

				grid.Children.Add(viaDescription, 0, 2);
				grid.Children.Add(GetViaViews(), 1, 2);
			}

			return grid;
		}
		/// <summary>
		/// Creates one label per successive destination, in list order, stacked in the middle
		/// column of row 2. These labels truncate at the tail, unlike the word-wrapped ones around
		/// them.
		/// </summary>
		private View GetViaViews()
		{
			var stack = new StackLayout();
			stack.SetAutomationProperties("View.ActiveNavigationDescription.View.Vias");

			foreach (var via in _currentNavigationParameters.SuccessiveDestinations)
			{
				var label = new Xamarin.Forms.Label()
				{
					Text = via.FullName,
					TextColor = BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
					Margin = EvletroThickness.Thickness(0, 8, 16, 8),
					MaxLines = 1,
					LineBreakMode = LineBreakMode.TailTruncation,
					Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center
				};

				label.SetAutomationProperties("View.ActiveNavigationDescription.View.Vias.Label.FullName");

				stack.Children.Add(label);
			}

			return stack;
		}
		/// <summary>
		/// Shows a running spinner followed by a "looking for origin" text in a horizontal row.
		/// </summary>
		private View GetAcitvityIndicatorView()
		{
			var view = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal
			};

			view.SetAutomationProperties("View.ActivityIndicatorView");

			var activityIndicator = new ActivityIndicator()
			{
				IsRunning = true,
				IsVisible = true,
				HeightRequest = 20,
				WidthRequest = 20,
				Margin = EvletroThickness.Thickness(16, 8, 16, 8),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Color = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"]
			};

			activityIndicator.SetAutomationProperties("View.ActivityIndicatorView.View.ActivityIndicator");

			var label = new Xamarin.Forms.Label()
			{
				Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Xamarin.Forms.Style,
				TextColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"],
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Margin = EvletroThickness.Thickness(8, 0, 0, 0),
				Text = I18n.I18n.Get("Navigation_LookingForOrigin")
			};

			label.SetAutomationProperties("View.ActivityIndicatorView.Label.ActivityIndicator");
			view.Children.Add(activityIndicator);
			view.Children.Add(label);
			return view;
		}

		/// <summary>
		/// Puts the icon above the text in a one-column, two-row grid, then wraps that grid in a
		/// fully transparent EvletroButton so only the grid's look shows. The given handler is
		/// attached to the button's Clicked event. The automation id includes the localized text,
		/// so it changes with the language.
		/// </summary>
		private EvletroButton GetButtonView(string iconName, string text, EventHandler<EventArgs> tapped)
		{	
			var grid = new Grid()
			{
				Margin = EvletroThickness.Thickness(16, 0, 16, 16),
				ColumnSpacing = 0,
				BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["OdvOptionViewBackgroundColor"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(5, 15, 5, 15)
			};

			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{
					Width = GridLength.Star
				}
			);

			grid.RowDefinitions.Add(
				new RowDefinition
				{
					Height = GridLength.Auto
				}
			);

			grid.RowDefinitions.Add(
				new RowDefinition
				{
					Height = GridLength.Auto
				}
			);

			var image = new Image()
			{
				WidthRequest = 30,
				HeightRequest = 30,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Source = ImageHelper.GetImageSource(iconName, true)
			};

			var label = new Xamarin.Forms.Label()
			{
				Text = text,
				HorizontalOptions = LayoutOptions.Center
			};

			grid.Children.Add(image, 0, 0);
			grid.Children.Add(label, 0, 1);

            EvletroButton button = new EvletroButton("", EvletroButton.ButtonShape.Rectangle, null, null, 0)
            {
                Margin = EvletroThickness.Thickness(4, 4, 4, 4),
                BackgroundColor = Color.Transparent,
                FillColor = Color.Transparent,
                BorderColor = Color.Transparent
            };

            button.Children.Add(grid);

			button.SetAutomationProperties("View.Button." + text);
			button.Clicked += tapped;
			return button;
		}

		/// <summary>
		/// Places a heading above the list of navigation settings inside a scroll view.
		/// </summary>
		private View GetSettingsView()
		{
			var scroller = new ScrollView();
            scroller.BackgroundColor = Color.White;
            var settingsStack = new Grid();
			settingsStack.RowDefinitions.Add(
				new RowDefinition
				{
					Height = GridLength.Auto
				}
			);

			settingsStack.RowDefinitions.Add(
				new RowDefinition
				{
					Height = GridLength.Auto
				}
			);

			settingsStack.BackgroundColor = Color.White;
			settingsStack.SetAutomationProperties("View.SettingsView");

			var label = new Xamarin.Forms.Label()
			{
				Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Xamarin.Forms.Style,
				TextColor = (Color)Xamarin.Forms.Application.Current.Resources["ContentTextColor"],
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Margin = EvletroThickness.Thickness(8, 8, 0, 8),
				Text = I18n.I18n.Get("Title_NavigationSettingsPage")
			};

			label.SetAutomationProperties("View.SettingsView.Label.Settings");

			var settings = new StackLayout();

			// Entries are added in the order the helper returns them, and any entry whose GetView
			// returns null is skipped.
			foreach (var entry in SettingsHelper.GetNavigationSettings())
			{
				var view = entry.GetView();

				if (view != null)
				{
					// Only entries in hierarchicalMode get a tap action. That action treats the
					// entry as a SettingsGroup and opens a detail page with its group detail and
					// localized title.
					if (entry.Mode.Equals("hierarchicalMode"))
					{
						var tap = new TapGestureRecognizer();
						// The lambda captures the foreach variable, which C# creates fresh on each
						// pass, so each tap opens the page for its own entry.
						tap.Tapped += (a, d) =>
						{
							Navigation.PushAsync(new SettingsDetailPage((entry as SettingsGroup).GetSettingsGroupDetail(), I18n.I18n.Get((entry as SettingsGroup).Title)), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);
						};

						view.GestureRecognizers.Add(tap);
					}

					settings.Children.Add(view);
				}
			}

			settingsStack.Children.Add(label, 0, 0);
			settingsStack.Children.Add(settings, 0, 1);

			scroller.Content = settingsStack;
			return scroller;
		}

		/// <summary>
		/// Full opacity only when both ends are set. For example, an origin with a null destination
		/// gives 0.6.
		/// </summary>
		private void UpdateGuideMeButton()
		{
			if (_pageController.Origin != null && _pageController.Destination != null)
			{
				_guideMeButton.Opacity = 1D;
			}
			else
			{
				_guideMeButton.Opacity = 0.6D;
			}
		}

        /// <summary>
        /// Sets the field to null when the key is absent, so a state from an earlier navigation is
        /// not passed on resume.
        /// </summary>
        private void UpdateCurrentNavigationControllerState()
        {
            if (GlobalDataManager.Instance.HasGlobalValue(NavigationKeys.SaveNavigationCurrentNavigationControllerState))
            {
                this._currentControllerState = (NavigationControllerState)GlobalDataManager.Instance.GetGlobalValue(NavigationKeys.SaveNavigationCurrentNavigationControllerState);
            }
            else
            {
                this._currentControllerState = null;
            }
        }

        /// <summary>
        /// The state must be read first, because the views and the button both depend on
        /// _navigationState and _currentNavigationParameters.
        /// </summary>
        private void UpdateStateAndViews()
        {
            UpdateCurrentNavigationState();
            UpdateNavigationViews();
            UpdateGuideMeButton();
        }
		private void UpdateCurrentNavigationState()
		{
			if (GlobalDataManager.Instance.HasGlobalValue(NavigationKeys.NavigationCurrentParameters))
			{
                this._currentNavigationParameters = (CurrentNavigationParameters)GlobalDataManager.Instance.GetGlobalValue(NavigationKeys.NavigationCurrentParameters);
				_navigationState = NavigationState.NavigationStarted;
			}
			else
			{
                this._currentNavigationParameters = null;
				_navigationState = NavigationState.NavigationNotStarted;
			}
		}

		/// <summary>
		/// The not-started case always builds a new form.
		/// </summary>
		private void UpdateNavigationViews()
		{
			if (NavigationState.NavigationNotStarted.Equals(_navigationState))
			{
				_navigationStateView.Content = GetDefaultNavigationView();
			}
			else if (NavigationState.NavigationStarted.Equals(_navigationState))
			{
				// On the first show with a navigation already running, the form was never built,
				// so its fields are null. The form is built here only to fill those fields, so the
				// Set...Content calls below have targets, and the returned view is discarded.
				if (_originContentView == null)
				{
					GetDefaultNavigationView();
				}

				_navigationStateView.Content = GetActiveNavigationView();
			}

			// These run in both states, so the controller's inputs stay mirrored into the form
			// fields even while the active view is shown.
			SetOriginContent();
			SetDestinationContent();
            SetViaContent();
        }
		/// <summary>
		/// A stored current trip takes priority and is restarted through RestartWithTrip. Only
		/// without one is a new trip requested from the controller.
		/// </summary>
		protected void NavigationStart_Tapped(object sender, EventArgs e)
		{
			if (_currentNavigationParameters?.CurrentTrip != null)
			{
				RestartWithTrip(_currentNavigationParameters.CurrentTrip);
				return;
			}

			_pageController.RequestTrip();
		}

		/// <summary>
		/// With a saved controller state, the detail page gets the successive destinations and that
		/// state so it can continue. Without one, it gets only the trip and destination. With no
		/// parameters at all, the tap does nothing.
		/// </summary>
		protected async void NavigationResume_Tapped(object sender, EventArgs e)
		{
			if (_currentControllerState.HasValue && _currentNavigationParameters != null)
			{
				await NavigationManager.Instance.PushAsync(new NavigationDetailPage(_currentNavigationParameters.CurrentTrip, _currentNavigationParameters.Destination, _currentNavigationParameters.SuccessiveDestinations, _currentControllerState));
			}
			else if (_currentNavigationParameters != null)
			{
				await NavigationManager.Instance.PushAsync(new NavigationDetailPage(_currentNavigationParameters.CurrentTrip, _currentNavigationParameters.Destination));
			}
		}

		/// <summary>
		/// A TrackingObserver for the controller's destination is created, started and stopped at
		/// once. Then the inputs and both global navigation keys are cleared, so
		/// UpdateStateAndViews finds no parameters and shows an empty default form.
		/// </summary>
		protected void NavigationQuit_Tapped(object sender, EventArgs e)
		{
			var observer = TrackingObserver.CreateInstance(_pageController.Destination, null, null, null);
			observer.Start(false);
			observer.Stop(true, true);

			ResetPageControllerOdvs();
			GlobalDataManager.Instance.RemoveGlobalValue(NavigationKeys.NavigationCurrentParameters);
			GlobalDataManager.Instance.RemoveGlobalValue(NavigationKeys.SaveNavigationCurrentNavigationControllerState);

			UpdateStateAndViews();
        }
		/// <summary>
		/// Returns false both when there is no origin and when the origin carries the
		/// current-position tag.
		/// </summary>
		private bool IsOriginSetByUser()
		{
			if (_pageController.Origin == null)
			{
				return false;
			}

			return !_pageController.Origin.HasTag("TAG_CURRENTPOSITION");
		}

		/// <summary>
		/// Clears all three inputs but leaves the stored navigation and saved state alone.
		/// </summary>
		private void ResetPageControllerOdvs()
		{
			_pageController.Origin = null;
			_pageController.Destination = null;
			_pageController.ViaPoints = null;
		}

		/// <summary>
		/// The controller is paused whenever the page is left, and it is resumed in OnNavigatedTo.
		/// </summary>
		public override void OnNavigatedFrom(NavigationMode mode)
		{
			_pageController?.Pause();
		}

		/// <summary>
		/// Branches on the page just left. Returning from the detail page refreshes only the saved
		/// controller state and keeps the inputs. Returning from the stop finder applies whichever
		/// selections it stored. Any other source, including none, resets the inputs and takes
		/// route data handed in under the navigation keys.
		/// </summary>
		public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
		{
			if (typeof(NavigationDetailPage).Equals(previousPageType))
			{
				UpdateCurrentNavigationControllerState();
			}
			else if (typeof(StopFinderPage).Equals(previousPageType))
			{
				if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION))
				{
					_pageController.Destination = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION);
					// Removing the key after reading means the selection is applied only once and
					// not again on a later return.
					GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION);
				}

				if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN))
				{
					_pageController.Origin = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN);
					GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN);
				}

                if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_VIA))
                {
                    _pageController.ViaPoints = (List<ViaPoint>)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_VIA);
                    GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_VIA);
                }
            }
			else
			{
				// Coming from elsewhere always clears earlier inputs, even when no new data
				// follows.
				ResetPageControllerOdvs();

				bool hasNewData = false;
				if (GlobalDataManager.Instance.HasGlobalValue(NavigationKeys.NavigationDestination))
				{
					_pageController.Destination = (Odv)GlobalDataManager.Instance.GetGlobalValue(NavigationKeys.NavigationDestination);
					GlobalDataManager.Instance.RemoveGlobalValue(NavigationKeys.NavigationDestination);

					hasNewData = true;
				}

				if (GlobalDataManager.Instance.HasGlobalValue(NavigationKeys.NavigationOrigin))
				{
					_pageController.Origin = (Odv)GlobalDataManager.Instance.GetGlobalValue(NavigationKeys.NavigationOrigin);
					GlobalDataManager.Instance.RemoveGlobalValue(NavigationKeys.NavigationOrigin);

					hasNewData = true;
				}

				if (GlobalDataManager.Instance.HasGlobalValue(NavigationKeys.NavigationVias))
				{
					_pageController.ViaPoints = (List<ViaPoint>)GlobalDataManager.Instance.GetGlobalValue(NavigationKeys.NavigationVias);
					GlobalDataManager.Instance.RemoveGlobalValue(NavigationKeys.NavigationVias);

					hasNewData = true;
				}

				// New route data discards the running navigation locally and globally before
				// UpdateStateAndViews reads it, so the default form with the new inputs is shown
				// instead of the active summary.
				if (hasNewData)
				{
					_currentControllerState = null;
                    _currentNavigationParameters = null;
					GlobalDataManager.Instance.RemoveGlobalValue(NavigationKeys.NavigationCurrentParameters);
					GlobalDataManager.Instance.RemoveGlobalValue(NavigationKeys.SaveNavigationCurrentNavigationControllerState);
				}
			}

			// Views are rebuilt before the controller resumes, so origin updates it sends land in
			// the current form.
			UpdateStateAndViews();
			_pageController?.Resume();

			// When tutorials are configured and the TutorialPageShown setting is absent, the
			// tutorial is shown modally and a pending trip is handled only after it closes.
			// Otherwise the pending trip is handled at once.
			if (CompanionAppConfig.Instance.Tutorials != null && !ProfileManager.Instance.HasAppSetting("TutorialPageShown"))
			{
				var tutorialPage = new TutorialPage(CompanionAppConfig.Instance.Tutorials);
				tutorialPage.OnClosed += (sender, e) =>
				{
					if (GlobalDataManager.Instance.HasGlobalValue(NavigationKeys.NavigationTrip))
					{
						var trip = (Trip)GlobalDataManager.Instance.GetGlobalValue(NavigationKeys.NavigationTrip);
                        // The trip is removed before it is handled, so it is processed only once.
                        GlobalDataManager.Instance.RemoveGlobalValue(NavigationKeys.NavigationTrip);
						HandleGivenTrip(trip);
					}
				};

				Navigation.PushModalAsync(tutorialPage);
			}
			else
			{
				if (GlobalDataManager.Instance.HasGlobalValue(NavigationKeys.NavigationTrip))
				{
					var trip = (Trip)GlobalDataManager.Instance.GetGlobalValue(NavigationKeys.NavigationTrip);
                    GlobalDataManager.Instance.RemoveGlobalValue(NavigationKeys.NavigationTrip);
					HandleGivenTrip(trip);
				}
			}
        }
		/// <summary>
		/// Runs up to two confirmation checks before restarting with the given trip. A departure
		/// already in the past asks whether to start anyway, and "No" blocks the start. A fresh
		/// position far from the trip's origin asks again, and "No" blocks the start and restarts
		/// origin detection. "Yes" to the second check cannot undo a "No" to the first. Example:
		/// departure 5 minutes ago answered "Yes", then a fix 30 seconds old lying 400 from the
		/// origin answered "No" gives no start and location tracking starts.
		/// </summary>
		private async void HandleGivenTrip(Trip trip)
		{
			var canStartImmediately = true;
			if (trip.RealtimeDepartureStamp < DateTimeHelper.Now())
			{
				if (!await Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Information"), I18n.I18n.Get("Navigation_StartWithAlreadyStartedTrip"), I18n.I18n.Get("Yes"), I18n.I18n.Get("No")))
				{
					canStartImmediately = false;
				}
			}

			// Without a fix from the last 60 seconds the distance check is skipped, and the trip's
			// own origin is accepted.
			if (EvletroLocationManager.HasPositionNotOlderThanSeconds(60))
			{
				var position = EvletroLocationManager.LastDeterminedPosition;
				// The position is converted to the origin's map coordinate type before DistanceTo,
				// so both points share one system. The threshold is 250 in DistanceTo's units.
				if (trip.Origin.DistanceTo(position.GetAsCoordinateType(trip.Origin.MapName)) > 250)
				{
					if (!await Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Information"), I18n.I18n.Get("Navigation_ShouldDetermineCurrentLocation"), I18n.I18n.Get("Yes"), I18n.I18n.Get("No")))
					{
						canStartImmediately = false;
						// Clearing the origin makes SetOriginContent show the spinner until
						// tracking delivers a new origin.
						_pageController.Origin = null;
						SetOriginContent();
						_pageController.StartLocationTracking();
					}
				}
			}

			if (canStartImmediately)
			{
				RestartWithTrip(trip);
			}
		}

		/// <summary>
		/// Tracking runs only while the page is visible. OnAppearing starts it again only in the
		/// conditions it checks.
		/// </summary>
		protected override void OnDisappearing()
		{
			_pageController?.StopLocationTracking();
		}

		/// <summary>
		/// Tracking starts only in the not-started state with no origin yet, so a chosen origin or
		/// a running navigation never triggers it.
		/// </summary>
		protected override void OnAppearing()
		{
			if (NavigationState.NavigationNotStarted.Equals(_navigationState) && _pageController.Origin == null && !IsOriginSetByUser())
			{
				_pageController?.StartLocationTracking();
			}
		}

		/// <summary>
		/// The whole handling is posted to the main thread because it changes views and shows
		/// alerts. Command actions not listed here are ignored.
		/// </summary>
		public void OnCommandTriggered(PageController source, EvletroCommand cmd)
		{
			MainThreadHelper.InvokeOnMainThread(() =>
			{
				if (cmd.CommandAction == EvletroCommandAction.SHOW_SNACKBAR)
				{
					var message = (string)cmd.GetParameter(EvletroCommandParameter.MESSAGE);
					// SHOW_SNACKBAR is shown as an alert with a single confirm button, using the
					// message parameter.
					Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Information"), message, I18n.I18n.Get("Confirm"));
				}
				else if(cmd.CommandAction == EvletroCommandAction.NAVIGATION_START_ORIGIN_UPDATED)
				{
					// A changed origin refreshes the origin slot only while no navigation runs,
					// since the active view does not show it.
					MainThreadHelper.InvokeOnMainThread(() => 
					{
						if (NavigationState.NavigationNotStarted.Equals(_navigationState))
						{
							SetOriginContent();
						}
					});
				}
				else if (cmd.CommandAction == EvletroCommandAction.NAVIGATION_RESTART_WITH_NEW_TRIP)
				{
					var newTrip = (Trip)cmd.GetParameter(EvletroCommandParameter.TRIP);
					// A new trip from the controller goes through the same via handling as a
					// manual restart.
					RestartWithTrip(newTrip);
				}
				else if(cmd.CommandAction == EvletroCommandAction.NAVIGATION_ON_POSITION_ERROR)
				{
					//Position Error gets ignored once the user has determined the start for their currently active navigation
					if (NavigationState.NavigationNotStarted.Equals(_navigationState))
					{
						SetSnackbar(I18n.I18n.Get("Error_CurrentPosition"));
						// After the error message, the origin slot shows the tappable
						// current-position prompt.
						SetOriginContent(true);
					}
				}
			});
		}

		/// <summary>
		/// When the controller has via Odvs, the first one becomes the detail page's target, and
		/// the rest followed by the final destination become the successive destinations. For
		/// example, vias [A, B] with destination D give target A and successive [B, D]. The new
		/// list is built from the controller's list, so removing the first entry leaves the
		/// controller's own list as it was.
		/// </summary>
		private async void RestartWithTrip(Trip trip)
		{
			if (_pageController.ViaOdvs != null && _pageController.ViaOdvs.Count > 0)
			{
				var firstVia = _pageController.ViaOdvs[0];

				var newVia = new List<Odv>(_pageController.ViaOdvs);
				newVia.RemoveAt(0);
				newVia.Add(_pageController.Destination);

				await NavigationManager.Instance.PushAsync(new NavigationDetailPage(trip, firstVia, newVia));
			}
			else
			{
				// Without vias, the controller's destination is the only target.
				await NavigationManager.Instance.PushAsync(new NavigationDetailPage(trip, _pageController.Destination));
			}
		}
	}
}
