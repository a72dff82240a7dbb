/*
 * Builds the header grid shown above departure pages, in one of two layouts. The default layout is
 * an editable origin input, a changed-settings view, an optional filter row and a date/time bar
 * with a search or refresh control; the summary layout is a compact label grid with an edit icon.
 * The constructor stores the page type and filter flag and calls Init, which picks the layout.
 * ReInit clears the children, runs Init again, reapplies the last departure point and calls Resume
 * to refresh the date/time and changed-settings texts. Tapping the summary forces the default
 * layout; the input, refresh and search handlers call ReInit(true), which clears that force before
 * the hosting page is notified through the public events.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Accessibility;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Companion.Util;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views
{
	public class DeparturePageHeaderView : Grid
	{
		/// <summary>
		/// CreateInstance builds whatever type this static holds, so a type assigned here is
		/// created in place of this class; it must have a constructor taking a DeparturePageType
		/// and a bool.
		/// </summary>
		public static Type TEMPLATE_TYPE = typeof(DeparturePageHeaderView);
		protected ContentView _activityIndicator;
		protected Label _dateTime;
		protected Label _dateTimeLabel;
		protected DateTimeButton _dateTimeButton;
		/// <summary>
		/// Chooses the layout in Init: DeparturePage always gets the default layout, any other page
		/// type gets the summary unless _forceDefaultLayout is set. It is also the prefix of most
		/// automation ids.
		/// </summary>
		protected DeparturePageType _departurePageType;
		protected Label _departurePoint;
		protected Label _departurePointLabel;
		protected ContentView _editContainer;
		/// <summary>
		/// When false, GetFilterLayout returns an empty grid and DepartureFilterLayout stays null,
		/// so no filter row is added.
		/// </summary>
		protected bool _enableDepartureFilterLayout;
		/// <summary>
		/// Built once by GetFilterLayout and kept across ReInit calls; later rebuilds add this same
		/// grid again instead of creating a new one.
		/// </summary>
		protected Grid _filterWrapperGrid;
		protected Label _changedSettings;
		protected Label _changedSettingsLabel;
		/// <summary>
		/// Kept so that ReInit can hand the point to the newly built input and labels through
		/// SetDeparturePoint.
		/// </summary>
		protected Odv _lastDeparturePoint;
		/// <summary>
		/// Set only by the summary layout and never cleared, so SetDeparturePoint keeps composing
		/// the summary accessibility text after a switch to the default layout.
		/// </summary>
		private Grid _summaryGrid;
		private StackLayout _lineFilterPanel;
		/// <summary>
		/// Set by Edit_Tapped to make Init build the default layout on a results page; ReInit(true)
		/// sets it back to false, which returns such a page to the summary layout.
		/// </summary>
		private bool _forceDefaultLayout = false;

		public static DeparturePageHeaderView CreateInstance(
		  DeparturePageType departurePageType,
		  bool enableDepartureFilterLayout = false)
		{
			// Activator picks the constructor by the runtime types of both arguments, so the bool
			// is always passed even though the parameter has a default here.
			return (DeparturePageHeaderView)Activator.CreateInstance(
			  TEMPLATE_TYPE,
			  departurePageType,
			  enableDepartureFilterLayout);
		}

		public DeparturePageHeaderView.DepartureHeaderViewType HeaderViewType { get; set; }

		public ChangedSettingsView ChangedSettingsView { get; protected set; }

		public OdvInputView DeparturePointInput { get; protected set; }

		public WrapLayout DepartureFilterLayout { get; protected set; }

		public List<Common.Efa.Basic.Line> LinesList { get; set; } = new List<Common.Efa.Basic.Line>();

		public event EventHandler OnChangedSettingsViewClick;

		public event EventHandler OnCurrentPositionClick;

		public event EventHandler OnPointInputClick;

		public event EventHandler OnRefreshClick;

		public DeparturePageHeaderView(
		  DeparturePageType departurePageType,
		  bool enableDepartureFilterLayout)
		{
			_departurePageType = departurePageType;
			_enableDepartureFilterLayout = enableDepartureFilterLayout;
			// The style comes from the application resources under the key shown; the as cast
			// leaves Style null if that entry is not a Style.
			Style = Application.Current.Resources["Xamarin.Forms.Grid"] as Style;
			// Init is virtual and runs from the constructor, so an override in a subclass runs
			// before that subclass's own constructor body has set its fields.
			Init();
			RowSpacing = 0.0;
			// WORKAROUND: This enables the bleeding edge behind the elements!
			Margin = EvletroThickness.Thickness(0, 0, 0, -1);
		}

		protected virtual void Init()
		{
			// Runs first in both layouts: the summary reads GetChangedSettingsText from this
			// instance in CreateSummaryLayoutViews, while the default layout replaces it with a
			// new instance in GetDepartureHeaderView.
			InitChangedSettingsView();
			// Example: a DepartureResultPage header starts as Summary; after Edit_Tapped sets
			// _forceDefaultLayout, the next Init takes this branch and reports Default.
			if (_departurePageType.Equals(DeparturePageType.DeparturePage) || _forceDefaultLayout)
			{
				InitDefaultHeaderLayout();
				HeaderViewType = DeparturePageHeaderView.DepartureHeaderViewType.Default;
			}
			else
			{
				// Must precede InitSummaryHeaderLayout, which places the labels and edit container
				// created here into _summaryGrid; without it those children would be null.
				CreateSummaryLayoutViews();
				InitSummaryHeaderLayout();
				HeaderViewType = DeparturePageHeaderView.DepartureHeaderViewType.Summary;
			}
		}

		/// <summary>
		/// Rebuilds the whole header from scratch; pass true to drop a forced default layout and
		/// return to the layout the page type dictates.
		/// </summary>
		public void ReInit(bool resetLayoutMode = false)
		{
			if (resetLayoutMode)
			{
				_forceDefaultLayout = false;
			}
			// Only the children are removed here; row and column definitions are cleared by the
			// layout method that Init calls next.
			Children.Clear();
			Init();
			// The views just built by Init start without a departure point, so the remembered one
			// is reapplied before Resume fills in date/time and settings.
			SetDeparturePoint(_lastDeparturePoint);
			Resume();
		}

		/// <summary>
		/// Two auto rows in one column: the origin input with changed settings and filters on top,
		/// the date/time bar below.
		/// </summary>
		protected virtual void InitDefaultHeaderLayout()
		{
			// Reset
			RowDefinitions.Clear();
			// Clearing is required because the same grid is laid out again on every ReInit, and
			// leftover definitions would add rows and columns.
			ColumnDefinitions.Clear();
			// Set design
			BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
			// Set stuff
			RowDefinitions.Add(new RowDefinition()
			{
				Height = GridLength.Auto
			});
			RowDefinitions.Add(new RowDefinition()
			{
				Height = GridLength.Auto
			});
			ColumnDefinitions.Add(new ColumnDefinition());
			// GetDepartureHeaderView also replaces DeparturePointInput and ChangedSettingsView, so
			// both properties point at the views of the current layout.
			Children.Add(GetDepartureHeaderView(), 0, 0);
			// Built after GetDepartureHeaderView because GetRefreshView, called from
			// GetDateTimeView, reads ChangedSettingsView.
			Children.Add(GetDateTimeView(), 0, 1);
		}

		/// <summary>
		/// Places _summaryGrid in row 0 and the filter stack in row 1 of the header.
		/// </summary>
		protected virtual void InitSummaryHeaderLayout()
		{
			// Reset
			RowDefinitions.Clear();
			ColumnDefinitions.Clear();
			// Set stuff
			RowDefinitions.Add(new RowDefinition()
			{
				Height = GridLength.Auto
			});
			RowDefinitions.Add(new RowDefinition()
			{
				Height = GridLength.Auto
			});
			RowDefinitions.Add(new RowDefinition()
			{
				Height = GridLength.Auto
			});
			// Set design
			BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];

			// This recognizer is on the header itself, so a tap anywhere on the summary, not only
			// on the edit icon, switches to the default layout.
			TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();

			gestureRecognizer.Tapped += Edit_Tapped;
			GestureRecognizers.Add(gestureRecognizer);

			_summaryGrid = new Grid();

			_summaryGrid.RowDefinitions.Add(new RowDefinition()
			{
				Height = GridLength.Auto
			});
			_summaryGrid.RowDefinitions.Add(new RowDefinition()
			{
				Height = GridLength.Auto
			});
			_summaryGrid.RowDefinitions.Add(new RowDefinition()
			{
				Height = GridLength.Auto
			});
			// Column 0 holds the captions, column 1 the bold values (a ColumnDefinition without a
			// width is star-sized), and column 2 the 40-unit edit icon.
			_summaryGrid.ColumnDefinitions.Add(new ColumnDefinition()
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			_summaryGrid.ColumnDefinitions.Add(new ColumnDefinition());
			_summaryGrid.ColumnDefinitions.Add(new ColumnDefinition()
			{
				Width = new GridLength(40, GridUnitType.Absolute)
			});

			_summaryGrid.Children.Add(_departurePointLabel, 0, 0);
			_summaryGrid.Children.Add(_departurePoint, 1, 0);
			// This overload takes left, right, top and bottom with exclusive ends, so the edit
			// icon covers column 2 across rows 0 and 1.
			_summaryGrid.Children.Add(_editContainer, 2, 3, 0, 2);
			_summaryGrid.Children.Add(_dateTimeLabel, 0, 1);
			_summaryGrid.Children.Add(_dateTime, 1, 1);
			_summaryGrid.Children.Add(_changedSettingsLabel, 0, 3);
			_summaryGrid.Children.Add(_changedSettings, 1, 3);

			Children.Add(_summaryGrid, 0, 0);
			// false because the summary already lists changed settings in its own labels, so only
			// the filter layout goes into this stack.
			Children.Add(GetFilterAndChangedSettingsView(false), 0, 1);
		}

		/// <summary>
		/// A call with no arguments binds to this overload rather than to the optional parameter of
		/// the other one, so it always includes the changed-settings view.
		/// </summary>
		protected virtual View GetFilterAndChangedSettingsView()
		{
			return GetFilterAndChangedSettingsView(true);
		}

		/// <summary>
		/// The returned stack is empty when the filter layout is disabled and addChangedSettings is
		/// false; the bottom margin of 6 applies in either case.
		/// </summary>
		protected virtual View GetFilterAndChangedSettingsView(bool addChangedSettings = true)
		{
			StackLayout stackLayout = new StackLayout()
			{
				Margin = EvletroThickness.Thickness(0, 0, 0, 6)
			};
			if (addChangedSettings)
			{
				stackLayout.Children.Add(ChangedSettingsView);
			}
			// Called before the null check because GetFilterLayout creates DepartureFilterLayout
			// on its first enabled call; when the feature is off the empty grid it returns is not
			// added.
			View filterLayout = GetFilterLayout();
			if (DepartureFilterLayout != null)
			{
				stackLayout.Children.Add(filterLayout);
			}
			return stackLayout;
		}

		/// <summary>
		/// IgnoreEfaSettings is set to true; the automation id becomes the page type name plus
		/// ".View.ChangedSettings", e.g. "DepartureResultPage.View.ChangedSettings".
		/// </summary>
		protected virtual void InitChangedSettingsView()
		{
			ChangedSettingsView = new ChangedSettingsView()
			{
				IgnoreEfaSettings = true,
				Margin = EvletroThickness.Thickness(12, 0, 12, 0),
				TextColor = (Color)Application.Current.Resources["SecondaryTextColor"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			AccessibilityExtension.SetAutomationProperties(ChangedSettingsView, _departurePageType.ToString() + ".View.ChangedSettings");
			// Clicks reach the hosting page through ChangedSettingsView_OnClick, which raises
			// OnChangedSettingsViewClick.
			ChangedSettingsView.OnClick += ChangedSettingsView_OnClick;
		}

		protected virtual void CreateSummaryLayoutViews()
		{
			// The returned view is not placed in the summary grid; the call creates
			// DeparturePointInput, which SetDeparturePoint reads once _summaryGrid exists.
			View departurePointView = GetDeparturePointView();
			// Departure point
			_departurePointLabel = new Label()
			{
				Text = I18n.Get("OriginLabel"),
				Margin = EvletroThickness.Thickness(12, 0, 6, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				TextColor = (Color)Application.Current.Resources["ToolbarElementColor"],
				LineBreakMode = LineBreakMode.NoWrap
			};
			AccessibilityExtension.SetAutomationProperties(_departurePointLabel, _departurePageType.ToString() + ".Label.Origin");
			_departurePoint = new Label()
			{
				Text = "",
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = EvletroThickness.Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				FontAttributes = FontAttributes.Bold,
				TextColor = (Color)Application.Current.Resources["PrimaryTextColor"]
			};
			// Date time
			_dateTimeLabel = new Label()
			{
				Text = I18n.Get("TripResultPage_DateTimeLabel"),
				Margin = EvletroThickness.Thickness(12, 0, 6, 0),
				HorizontalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				TextColor = (Color)Application.Current.Resources["ToolbarElementColor"],
				LineBreakMode = LineBreakMode.NoWrap
			};
			// Starts with today's date string; Resume replaces it with the text for the stored
			// DateTimeSetting.
			_dateTime = new Label()
			{
				Text = DateTimeHelper.GetDateString(DateTimeHelper.Now()),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = EvletroThickness.Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				FontAttributes = FontAttributes.Bold,
				TextColor = (Color)Application.Current.Resources["PrimaryTextColor"]
			};
			// Read once while the views are built, so the caption and value show the settings as
			// they were at the last Init; both labels are hidden when the text is null or empty.
			string changedSettingsText = ChangedSettingsView.GetChangedSettingsText(false, true);
			// Changed settings
			_changedSettingsLabel = new Label()
			{
				Text = I18n.Get("ChangedSettings_LabelShort"),
				Margin = EvletroThickness.Thickness(12, 0, 6, 0),
				HorizontalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				TextColor = (Color)Application.Current.Resources["ToolbarElementColor"],
				LineBreakMode = LineBreakMode.NoWrap,
				IsVisible = !String.IsNullOrEmpty(changedSettingsText)
			};
			_changedSettings = new Label()
			{
				Text = changedSettingsText,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = EvletroThickness.Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				FontAttributes = FontAttributes.Bold,
				TextColor = (Color)Application.Current.Resources["PrimaryTextColor"],
				IsVisible = !String.IsNullOrEmpty(changedSettingsText)
			};
			// Edit
			Image image = GetEditImage();
			AccessibilityExtension.SetAutomationProperties(image, _departurePageType.ToString() + ".Image.DefaultLayout", I18n.Get("Accessibility_Edit"));
			// The icon gets its own tap recognizer in addition to the one InitSummaryHeaderLayout
			// puts on the whole header; both lead to Edit_Tapped.
			_editContainer = new ContentView()
			{
				Margin = EvletroThickness.Thickness(8, 0, 8, 0),
				VerticalOptions = LayoutOptions.Center,
				Content = image
			};
			TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
			gestureRecognizer.Tapped += Edit_Tapped;
			_editContainer.GestureRecognizers.Add(gestureRecognizer);
		}

		/// <summary>
		/// Returns a 30 by 30 icon from the "toolbar_edit" image; overriding this changes the icon
		/// in the summary layout's edit container.
		/// </summary>
		protected virtual Image GetEditImage()
		{
			var editImage = new Image()
			{
				WidthRequest = 30,
				HeightRequest = 30,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Source = Com.Evletro.Common.Util.Helpers.ImageHelper.GetImageSource("toolbar_edit")
			};
			AccessibilityExtension.SetAutomationProperties(editImage, _departurePageType.ToString() + ".Image.DefaultLayout", I18n.Get("Accessibility_Edit"));
			return editImage;
		}

		/// <summary>
		/// Builds the filter row once and returns the cached grid afterwards. Columns: 54 units for
		/// the description, a star column shared by the filter chips and the loading indicator, and
		/// an optional auto column for the filter-page button.
		/// </summary>
		protected virtual View GetFilterLayout()
		{
			if (_filterWrapperGrid == null && _enableDepartureFilterLayout)
			{
				_filterWrapperGrid = new Grid();

				_filterWrapperGrid.ColumnDefinitions.Add(new ColumnDefinition()
				{
					Width = 54,
				});
				_filterWrapperGrid.ColumnDefinitions.Add(new ColumnDefinition()
				{
					Width = GridLength.Star
				});
				_filterWrapperGrid.RowDefinitions.Add(new RowDefinition()
				{
					Height = GridLength.Auto
				});

				// Tab order puts this grid before the filter icon, which gets TabIndex 1 below.
				_filterWrapperGrid.TabIndex = 0;

				var lineFilterDescription = new Label()
				{
					Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					TextColor = (Color)Application.Current.Resources["PrimaryTextColor"],
					Margin = EvletroThickness.Thickness(12, 0, 0, 0),
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center,
					Text = I18n.Get("DeparturePageHeader_FilterLayout_Description")
				};
				AccessibilityExtension.SetAutomationProperties(lineFilterDescription, "DeparturePageHeaderView.FilterLayout.Label.Description");

				DepartureFilterLayout = new WrapLayout
				{
					BackgroundColor = Color.Transparent,
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalSpacing = 10
				};
				AccessibilityExtension.SetAutomationProperties(DepartureFilterLayout, "DeparturePageHeaderView.Layout.DepartureFilterLayout");

				// Binding the description's visibility to the wrap layout means hiding the chips
				// also hides their description, with no extra code at each toggle.
				Binding isVisibleBinding = new Binding(
				  "IsVisible",
				  source: DepartureFilterLayout);

				lineFilterDescription.SetBinding(
				  Label.IsVisibleProperty,
				  isVisibleBinding);

				_lineFilterPanel = new StackLayout()
				{
					Orientation = StackOrientation.Horizontal,
					BackgroundColor = Color.Transparent,
					Margin = EvletroThickness.Thickness(0, 0, 8, 0)
				};
				AccessibilityExtension.SetAutomationProperties(_lineFilterPanel, "DeparturePageHeaderView.FilterLayout.StackLayout.LineFilterPanel");

				var filterImage = new Image
				{
					Source = ImageHelper.GetImageSource("toolbar_filter"),
					VerticalOptions = LayoutOptions.Center,
					HeightRequest = 30,
					WidthRequest = 30,
					Margin = EvletroThickness.Thickness(4, 0, 0, 0)
				};
				AccessibilityExtension.SetAutomationProperties(filterImage, "DeparturePageHeaderView.FilterLayout.Image.Filter");

				filterImage.TabIndex = 1;

				_lineFilterPanel.Children.Add(filterImage);

				// The indicator and DepartureFilterLayout are both placed in column 1, so they
				// overlap; HideActivityIndicator and ShowActivityIndicator toggle the indicator.
				_activityIndicator = new ContentView()
				{ Content = GetAcitvityIndicatorView() };

				_filterWrapperGrid.Children.Add(lineFilterDescription, 0, 0);
				_filterWrapperGrid.Children.Add(DepartureFilterLayout, 1, 0);

				// With the platform's accessibility utilities active, the indicator is left out of
				// the grid; _activityIndicator still exists, so the show and hide calls stay
				// valid.
				if (DependencyService.Get<IAccessibilityUtils>().IsActivated())
				{
					_filterWrapperGrid.Children.Remove(_activityIndicator);
				}
				else
				{
					_filterWrapperGrid.Children.Add(_activityIndicator, 1, 0);
				}

				// When no means-of-transport filters are configured, the chips and indicator are
				// hidden, and through the binding the description as well.
				if (!HasDepartureMotFilter())
				{
					DepartureFilterLayout.IsVisible = false;
					_activityIndicator.IsVisible = false;
				}

				// The third column and the tappable filter icon exist only if either the line or
				// the platform filter is enabled in the app config.
				if (AppConfig.Instance.Departures_EnableLineFilter || AppConfig.Instance.Departures_EnablePlatformFilter)
				{
					_filterWrapperGrid.ColumnDefinitions.Add(new ColumnDefinition()
					{
						Width = GridLength.Auto
					});

					TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
					tapGestureRecognizer.Tapped += async (sender, e) =>
					{
						// LinesList is read when the tap happens, so the filter page receives
						// whatever list the property holds at that moment.
						await Navigation.PushAsync(new global::Evletro.Companion.Template.Page.DepartureFilterPage(LinesList));
					};
					_lineFilterPanel.GestureRecognizers.Add(tapGestureRecognizer);

					// With nearby stops forced, the icon starts hidden; ShowDepartureFilterLayout
					// makes it visible later.
					if (CompanionAppConfig.Instance.Departures_ForceNearbyStops)
					{
						_lineFilterPanel.IsVisible = false;
					}
					_filterWrapperGrid.Children.Add(_lineFilterPanel, 2, 0);
				}
			}
			else if (_filterWrapperGrid == null)
			{
				// Filter layout disabled: an empty grid is cached so later calls return it without
				// building anything.
				_filterWrapperGrid = new Grid();
			}
			return _filterWrapperGrid;
		}

		/// <summary>
		/// Five rows: a 9-unit top gap, the origin row (1), a 3-unit gap, the row with changed
		/// settings and filters (3), and a final star row left empty.
		/// </summary>
		protected virtual View GetDepartureHeaderView()
		{
			Grid grid = new Grid();
			// Set design
			grid.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
			grid.RowDefinitions.Add(new RowDefinition()
			{
				Height = new GridLength(9, GridUnitType.Absolute)
			});
			grid.RowDefinitions.Add(new RowDefinition()
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			grid.RowDefinitions.Add(new RowDefinition()
			{
				Height = new GridLength(3, GridUnitType.Absolute)
			});
			grid.RowDefinitions.Add(new RowDefinition()
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			grid.RowDefinitions.Add(new RowDefinition()
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			// Add elements
			grid.Children.Add(GetDeparturePointView(), 0, 1);
			StackLayout stackLayout = new StackLayout();

			// Replaces the instance from InitChangedSettingsView with one having wider margins;
			// the property then refers to this one, which is the instance Resume updates.
			this.ChangedSettingsView = new ChangedSettingsView()
			{
				IgnoreEfaSettings = true,
				Margin = EvletroThickness.Thickness(18, 0, 18, 6),
				TextColor = (Color)Application.Current.Resources["SecondaryTextColor"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			AccessibilityExtension.SetAutomationProperties(ChangedSettingsView, _departurePageType.ToString() + ".View.ChangedSettings");
			ChangedSettingsView.OnClick += ChangedSettingsView_OnClick;
			stackLayout.Children.Add(ChangedSettingsView);

			View filterLayout = GetFilterLayout();
			if (DepartureFilterLayout != null)
			{
				stackLayout.Children.Add(filterLayout);
			}

			grid.Children.Add(stackLayout, 0, 3);
			return grid;
		}

		/// <summary>
		/// Returns a horizontal row of a running 20 by 20 spinner and the localized loading text,
		/// used as the content of _activityIndicator.
		/// </summary>
		protected virtual View GetAcitvityIndicatorView()
		{
			StackLayout stackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
			AccessibilityExtension.SetAutomationProperties(stackLayout, _departurePageType.ToString() + ".View.ActivityIndicatorView");

			ActivityIndicator activityIndicator = new ActivityIndicator()
			{
				IsRunning = true,
				IsVisible = true,
				HeightRequest = 20,
				WidthRequest = 20,
				Margin = EvletroThickness.Thickness(10, 5, 0, 5),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Color = (Color)Application.Current.Resources["PrimaryTextColor"]
			};
			AccessibilityExtension.SetAutomationProperties(activityIndicator, _departurePageType.ToString() + ".View.ActivityIndicator");

			Label activityIndicatorLabel = new Label()
			{
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				TextColor = (Color)Application.Current.Resources["PrimaryTextColor"],
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Margin = EvletroThickness.Thickness(8, 0, 0, 0),
				Text = I18n.Get("DepartureMotFilter_Loading")
			};
			AccessibilityExtension.SetAutomationProperties(stackLayout, _departurePageType.ToString() + ".Label.ActivityIndicator");

			stackLayout.Children.Add(activityIndicator);
			stackLayout.Children.Add(activityIndicatorLabel);

			return stackLayout;
		}

		/// <summary>
		/// Each call creates a new DeparturePointInput with Odv null and wires its events, so the
		/// property always refers to the most recently built input; SetDeparturePoint fills in the
		/// point.
		/// </summary>
		protected virtual View GetDeparturePointView()
		{
			Grid grid = new Grid();
			// Set stuff
			grid.RowDefinitions.Add(new RowDefinition()
			{
				Height = GridLength.Auto
			});
			grid.ColumnDefinitions.Add(new ColumnDefinition()
			{
				Width = GridLength.Auto
			});
			grid.ColumnDefinitions.Add(new ColumnDefinition()
			{
				Width = GridLength.Star
			});
			// Add elements
			var label = new Label()
			{
				Text = I18n.Get("OriginLabel"),
				Margin = EvletroThickness.Thickness(12, 0, 0, 4),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				TextColor = (Color)Application.Current.Resources["ToolbarElementColor"],
				LineBreakMode = LineBreakMode.NoWrap
			};
			AccessibilityExtension.SetAutomationProperties(label, _departurePageType.ToString() + ".Label.Origin");

			// The input's clicks go to handlers that rebuild the header with ReInit(true) and then
			// raise OnPointInputClick or OnCurrentPositionClick.
			DeparturePointInput = new OdvInputView(OdvInputView.OdvInputType.Departure)
			{
				Margin = EvletroThickness.Thickness(12, 0, 20, 6),
				Odv = null,
				CurrentPositionImageVisible = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			DeparturePointInput.OnClick += DeparturePointInput_OnClick;
			DeparturePointInput.OnCurrentPositionClick += DeparturePointInput_OnCurrentPositionClick;

			grid.Children.Add(label, 0, 0);
			grid.Children.Add(DeparturePointInput, 1, 0);

			return grid;
		}

		/// <summary>
		/// A bar with 3-unit spacer rows; the date/time button fills the star column in row 1 and
		/// an optional search or refresh control sits in the auto column.
		/// </summary>
		protected virtual View GetDateTimeView()
		{
			Grid grid = new Grid();

			// Set design
			grid.BackgroundColor = (Color)Application.Current.Resources["SecondaryColor"];
			grid.HorizontalOptions = LayoutOptions.FillAndExpand;
			grid.Padding = new Thickness(12, 0);

			// Set stuff
			grid.RowDefinitions.Add(new RowDefinition()
			{
				Height = new GridLength(3, GridUnitType.Absolute)
			});
			grid.RowDefinitions.Add(new RowDefinition()
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			grid.RowDefinitions.Add(new RowDefinition()
			{
				Height = new GridLength(3, GridUnitType.Absolute)
			});

			grid.ColumnDefinitions.Add(new ColumnDefinition()
			{
				Width = GridLength.Star
			});
			grid.ColumnDefinitions.Add(new ColumnDefinition()
			{
				Width = GridLength.Auto
			});

			this._dateTimeButton = Com.Evletro.Companion.Views.DateTimeButton.CreateInstance();
			this._dateTimeButton.Purpose = Com.Evletro.Companion.Template.Page.DateTimePickerPage.Purpose.Departures;
			this._dateTimeButton.VerticalOptions = LayoutOptions.FillAndExpand;
			this._dateTimeButton.TextColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["SecondaryTextColor"];
			AccessibilityExtension.SetAutomationProperties(_dateTimeButton, _departurePageType.ToString() + ".View.DateTime");
			// The departure/arrival choice on the button is offered unless the app config
			// suppresses it.
			this._dateTimeButton.IsDepArrChoiceEnabled = !Com.Evletro.Common.Util.AppConfig.Instance.Departures_SuppressDepArrChoice;
			this._dateTimeButton.SetValue(Xamarin.Forms.Grid.RowProperty, 1);
			grid.Children.Add(this._dateTimeButton);

			// Example: with automatic start on, a DeparturePage gets no extra control and a
			// results page gets refresh only when refresh is not already in the toolbar. With it
			// off, a DeparturePage gets the search button and a DepartureResultPage gets refresh
			// under the same toolbar condition.
			if (AppConfig.Instance.DepartureCalculation_StartAutomatically)
			{
				// If automatic departures is on, we don't need to update by the button, 
				// but we've added a refresh here...
				if (
					!_departurePageType.Equals(DeparturePageHeaderView.DeparturePageType.DeparturePage) &&
					!Com.Evletro.Common.Util.AppConfig.Instance.DeparturesAndTrips_ShowRefreshInToolbar)
				{
					grid.Children.Add(GetRefreshView());
				}
			}
			else
			{
				if (_departurePageType.Equals(DeparturePageType.DeparturePage))
				{
					grid.Children.Add(GetSearchView());
				}
				else if (
					_departurePageType.Equals(DeparturePageType.DepartureResultPage) &&
					!Com.Evletro.Common.Util.AppConfig.Instance.DeparturesAndTrips_ShowRefreshInToolbar)
				{
					grid.Children.Add(GetRefreshView());
				}
			}

			return grid;
		}

		/// <summary>
		/// Uses "header_reload" and falls back to "toolbar_reload" only when the first lookup
		/// returns null.
		/// </summary>
		protected virtual View GetRefreshView()
		{
			Image refreshImage = new Image()
			{
				HeightRequest = 20,
				WidthRequest = 20,
				VerticalOptions = LayoutOptions.Center,
				Source = Com.Evletro.Common.Util.Helpers.ImageHelper.GetImageSource("header_reload") ?? Com.Evletro.Common.Util.Helpers.ImageHelper.GetImageSource("toolbar_reload")
			};
			ContentView refreshView = new ContentView()
			{
				Content = refreshImage,
				Padding = new Thickness(6, 6, 12, 6)
			};
			TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
			gestureRecognizer.Tapped += Refresh_Tapped;
			refreshView.GestureRecognizers.Add(gestureRecognizer);
			string filterDescription = "";
			if (this.ChangedSettingsView.ExcludedLines != null)
			{
				foreach (var line in this.ChangedSettingsView.ExcludedLines)
				{
					filterDescription += line.Name + ", ";
				}
			}
			// The tappable wrapper is made one accessible element named "Refresh" plus the
			// localized button role, so screen readers announce it as a button.
			refreshView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			AccessibilityExtension.SetAutomationProperties(refreshView, _departurePageType.ToString() + ".View.Image.Refresh", I18n.Get("Refresh") + ", " + I18n.Get("Accessibility_Role_Button"));
			// Children.Add without coordinates was used by the caller, so the row and column are
			// set here through attached properties.
			refreshView.SetValue(Grid.RowProperty, 1);
			refreshView.SetValue(Grid.ColumnProperty, 1);
			return refreshView;
		}

		/// <summary>
		/// A tinted Search button exposed to accessibility as a single element labelled "Search".
		/// </summary>
		protected virtual View GetSearchView()
		{
			Grid grid = new Grid();
			grid.VerticalOptions = LayoutOptions.Center;
			grid.Padding = new Thickness(10, 4, 10, 4);
			grid.BackgroundColor = (Color)Application.Current.Resources["TripAndDepartureSearchBackgroundColor"];
			grid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			AccessibilityExtension.SetAutomationProperties(grid, null, I18n.Get("Search"));
			grid.ColumnDefinitions.Add(new ColumnDefinition()
			{
				Width = GridLength.Auto
			});
			grid.ColumnDefinitions.Add(new ColumnDefinition()
			{
				Width = GridLength.Auto
			});
			grid.RowDefinitions.Add(new RowDefinition()
			{
				Height = GridLength.Auto,
			});
			Image searchImage = new Image()
			{
				HeightRequest = 16,
				WidthRequest = 16,
				VerticalOptions = LayoutOptions.Center,
				Source = Com.Evletro.Common.Util.Helpers.ImageHelper.GetImageSource("toolbar_search_manual")
			};
			AccessibilityExtension.SetAutomationProperties(searchImage, _departurePageType.ToString() + ".View.Image.Search");
			Label label = new Label()
			{
				Text = I18n.Get("Search"),
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				TextColor = (Color)Application.Current.Resources["ToolbarElementColor"],
				VerticalOptions = LayoutOptions.Center,
				Margin = EvletroThickness.Thickness(6, 0, 0, 0)
			};
			AccessibilityExtension.SetAutomationProperties(label, _departurePageType.ToString() + ".View.Label.Search");
			grid.Children.Add(searchImage, 0, 0);
			grid.Children.Add(label, 1, 0);
			TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
			gestureRecognizer.Tapped += (s, e) =>
			{
				// The tap does nothing until a departure point is stored in the global data;
				// otherwise it resets to the page's own layout and opens the results page.
				if (GlobalDataManager.Instance.HasGlobalValue("DeparturePoint"))
				{
					ReInit(true);
					// The second argument animates the push only on iOS; the call is not awaited,
					// so the handler returns while navigation runs.
					Navigation.PushAsync(DepartureResultPage.CreateInstance(), Device.RuntimePlatform == Device.iOS);

				}
			};
			grid.GestureRecognizers.Add(gestureRecognizer);
			grid.SetValue(Grid.RowProperty, 1);
			grid.SetValue(Grid.ColumnProperty, 1);
			return grid;
		}

		/// <summary>
		/// Without a subscriber the tap does nothing; with one, the header is rebuilt first so the
		/// host sees a fresh header when it handles the refresh.
		/// </summary>
		protected void Refresh_Tapped(object sender, EventArgs e)
		{
			if (OnRefreshClick != null)
			{
				ReInit(true);
				OnRefreshClick(this, e);
			}
		}

		/// <summary>
		/// Also reached from ReInit. _dateTimeLabel and _dateTime exist only after summary views
		/// were built and are never cleared, so they keep being updated after a switch to the
		/// default layout.
		/// </summary>
		public virtual void Resume()
		{
			if (this._dateTimeButton != null)
			{
				this._dateTimeButton.RefreshButtonContent();
			}
			// A null setting is treated as departure below; a stored value of another type would
			// make this cast throw.
			DateTimeSetting dateTimeSetting = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
			if (_dateTimeLabel != null)
			{
				if (dateTimeSetting == null || dateTimeSetting.IsDepart)
				{
					_dateTimeLabel.Text = I18n.Get("Departs");
				}
				else
				{
					_dateTimeLabel.Text = I18n.Get("Arrivals");
				}
			}
			if (_dateTime != null)
			{
				_dateTime.Text = DateTimeHelper.GetDateTimeString(dateTimeSetting);
			}
			if (this.ChangedSettingsView != null)
			{
				// The argument passed to UpdateTextAndVisibility is false in the default layout
				// and true in the summary.
				if (this.HeaderViewType == DeparturePageHeaderView.DepartureHeaderViewType.Default)
				{
					this.ChangedSettingsView.UpdateTextAndVisibility(false);
					return;
				}
				else
				{
					this.ChangedSettingsView.UpdateTextAndVisibility(true);
				}
			}
		}

		/// <summary>
		/// Forwards the click with the header as sender and does not rebuild, unlike the input and
		/// refresh handlers.
		/// </summary>
		protected void ChangedSettingsView_OnClick(object sender, EventArgs e)
		{
			if (OnChangedSettingsViewClick != null)
			{
				OnChangedSettingsViewClick(this, e);
			}
		}

		/// <summary>
		/// Rebuilding with true drops a forced default layout, so a results page is back in its
		/// summary before the host reacts to the current-position tap.
		/// </summary>
		protected void DeparturePointInput_OnCurrentPositionClick(object sender, EventArgs e)
		{
			if (OnCurrentPositionClick != null)
			{
				ReInit(true);
				OnCurrentPositionClick(this, e);
			}
		}

		protected void DeparturePointInput_OnClick(object sender, EventArgs e)
		{
			if (OnPointInputClick != null)
			{
				ReInit(true);
				OnPointInputClick(this, e);
			}
		}

		/// <summary>
		/// Sets the flag before rebuilding so Init takes the default branch; ReInit is called
		/// without true to keep the flag.
		/// </summary>
		protected void Edit_Tapped(object sender, EventArgs e)
		{
			_forceDefaultLayout = true;
			MainThreadHelper.InvokeOnMainThread(() =>
			{
				ReInit();
			});
		}

		/// <summary>
		/// Marshalled to the main thread so it can be called from background loading code; a no-op
		/// when the filter row was never built.
		/// </summary>
		public void HideActivityIndicator()
		{
			MainThreadHelper.InvokeOnMainThread(() =>
			{
				if (_activityIndicator != null)
				{
					_activityIndicator.IsVisible = false;
				}
			});
		}

		public void ShowActivityIndicator()
		{

			MainThreadHelper.InvokeOnMainThread(() =>
			{
				if (_activityIndicator != null)
				{
					_activityIndicator.IsVisible = true;
				}
			});
		}

		/// <summary>
		/// Only reveals the filter-page icon hidden when nearby stops are forced; it does nothing
		/// if line and platform filters are both disabled.
		/// </summary>
		public void ShowDepartureFilterLayout()
		{
			MainThreadHelper.InvokeOnMainThread(() =>
			{
				if (_lineFilterPanel != null)
				{
					_lineFilterPanel.IsVisible = true;
				}
			});
		}

		/// <summary>
		/// True only when the configured list exists and has at least one entry.
		/// </summary>
		protected bool HasDepartureMotFilter()
		{
			return CompanionAppConfig.Instance.Departures_MotFilters != null && CompanionAppConfig.Instance.Departures_MotFilters.Count > 0;
		}

		/// <summary>
		/// Updates whichever views exist. In the summary it also composes one accessibility text
		/// for _summaryGrid from the stop name, the departs/arrivals caption, the date/time and the
		/// changed settings.
		/// </summary>
		public void SetDeparturePoint(Odv odv)
		{
			_lastDeparturePoint = odv;
			if (DeparturePointInput != null)
			{
				DeparturePointInput.Odv = odv;
			}
			if (_departurePoint != null)
			{
				_departurePoint.Text = odv.FullName;
			}
			if (_summaryGrid != null)
			{
				string listSeparator = ",";

				// Same object as odv, set a few lines above; DeparturePointInput exists because
				// CreateSummaryLayoutViews called GetDeparturePointView.
				string textDepartureStop = DeparturePointInput.Odv.FullName;

				string textIsDeparture = _dateTimeLabel != null ? _dateTimeLabel.Text : "";
				string textDateTime = DateTimeHelper.GetDateTimeString((DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting"));
				// The template placeholders are replaced by the stop, and by the caption and
				// date/time each prefixed with a comma; e.g. "Main St", ",Departs", ",10:00".
				string accessibilityText =
				  I18n.Get(
					"Accessibility_Template_DeparturePageCompactHeaderView",
					new Dictionary<string, string> {
						{ "-stop-", textDepartureStop },
						{ "-isdep-", listSeparator + textIsDeparture },
						{ "-datetime-", listSeparator + textDateTime }
					}
				  );

				string textChangedSettings = _changedSettings != null ? _changedSettings.Text : "";

				// The changed-settings part is appended after another comma, using the text shown
				// at the last Init.
				accessibilityText += listSeparator + I18n.Get("ChangedSettings_Label") + textChangedSettings;

				// Screen readers then treat the summary as a single element with a hint that
				// tapping changes the search.
				_summaryGrid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				AccessibilityExtension.SetAutomationProperties(_summaryGrid, null, accessibilityText, I18n.Get("Accessibility_TapToChangeHint"));
			}
		}

		/// <summary>
		/// Set by Init and read by Resume to decide how the changed-settings view updates.
		/// </summary>
		public enum DepartureHeaderViewType
		{
			Default,
			Summary
		}

		/// <summary>
		/// Passed at construction and fixed for the header's life; it selects the default layout
		/// for DeparturePage and the summary otherwise.
		/// </summary>
		public enum DeparturePageType
		{
			DeparturePage,
			DepartureResultPage
		}
	}
}
