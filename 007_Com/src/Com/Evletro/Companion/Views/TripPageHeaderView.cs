/*
 * Builds the header of the trip search and trip result pages as a Xamarin.Forms Grid in one of two
 * layouts. The editable default layout has origin, destination and optional via inputs, swap and
 * via icons, a changed-settings view and a date/time row with a search or refresh control. The
 * compact summary layout shows label/value rows and switches to the editable layout when tapped.
 * Init picks the layout from the page type and a force flag, and ReInit drops every child and
 * rebuilds, then replays the remembered origin, destination and vias through the setters. Taps on
 * child controls become the class's public events, most of them after a rebuild that returns a
 * result page to its summary layout.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Template.Page;
using Xamarin.Essentials;
using Xamarin.Forms;
using EvletroEventArgs = Com.Evletro.Common.EvletroEventArgs;

namespace Com.Evletro.Companion.Views
{
	/// <summary>
	/// Custom class for editing input for trips.
	/// </summary>
	public class TripPageHeaderView : Grid
	{
		/// <summary>
		/// Public and writable, so assigning a subclass type here makes CreateInstance build that
		/// subclass instead of this class.
		/// </summary>
		public static Type TEMPLATE_TYPE = typeof (TripPageHeaderView);

		public static TripPageHeaderView CreateInstance(TripPageType tripPageType)
		{
			// Activator passes tripPageType to a public constructor of TEMPLATE_TYPE, so that type
			// needs a constructor taking a TripPageType. It must also derive from
			// TripPageHeaderView, or the cast throws.
			return (TripPageHeaderView) Activator.CreateInstance(TEMPLATE_TYPE, new object[] { tripPageType });
		}

		/// <summary>
		/// Fixed at construction. TripPage always builds the default layout; TripResultPage builds
		/// the summary layout unless _forceDefaultLayout is set.
		/// </summary>
		public enum TripPageType
		{
			TripPage,
			TripResultPage
		}

		/// <summary>
		/// Mirrors which layout Init last built; UpdateChangedSettings branches on it.
		/// </summary>
		public enum TripHeaderViewType
		{
			Default,
			Summary
		}

		// Stored Last Values
		protected Odv _lastOrigin;
		/// <summary>
		/// Along with _lastOrigin and _lastVias, these remember the values given to the setters, so
		/// ReInit can replay them into the freshly created controls after a rebuild.
		/// </summary>
		protected Odv _lastDestination;
		protected List<ViaPoint> _lastVias;

		// Grids
		protected Grid _primaryGrid;
		/// <summary>
		/// Assigned only by InitSummaryHeaderLayout and never cleared by ReInit.
		/// UpdateAccesibilityText treats null as "no summary layout has been built yet".
		/// </summary>
		protected Grid _summaryGrid;

		// Controls 
		protected Label _originLabel;
		protected Label _origin;
		protected Label _destinationLabel;
		protected Label _destination;
		protected Label _viaLabel;
		protected Label _via;
		protected Label _dateTimeLabel;
		protected Label _dateTime;
		/// <summary>
		/// The edit icon of the summary layout; tapping it, like tapping the whole summary grid,
		/// goes to Edit_Tapped.
		/// </summary>
		protected ContentView _editContainer;
		protected Label _changedSettingsLabel;
		protected Label _changedSettings;

		// Views
		protected ContentView _returnTripImageContainer;
		protected ContentView _addViaImageContainer;
		protected ContentView _removeViaImageContainer;
		/// <summary>
		/// In the summary layout this view is never added to the grid. It only serves as the source
		/// of the short changed-settings text shown in _changedSettings.
		/// </summary>
		protected ChangedSettingsView _changedSettingsView;
		protected TripPageType _tripType;
		protected DateTimeButton _dateTimeButton;
		public ChangedSettingsView ChangedSettingsView => _changedSettingsView;
		public OdvInputView OriginPointInput { get; protected set; }
		public OdvInputView DestinationPointInput { get; protected set; }
		public OdvInputView ViaPointInput { get; protected set; }

		/// <summary>
		/// Drives SetViaVisibility. AddVia_Tapped sets it to true; ResetVia and RemoveVia_Tapped
		/// set it to false. AddViaControls and SetVias show the via controls without changing it.
		/// </summary>
		public bool IsViaShown { get; set; }

		public event EventHandler OnHeaderViewTypeChanged;
		public event EventHandler OnClearClick;
		public event EventHandler OnEditClick;
		public event EventHandler OnChangedSettingsViewClick;
		public event EventHandler OnCurrentPositionClick;
		public event EventHandler OnOriginInputClick;
		public event EventHandler OnDestinationInputClick;
		public event EventHandler OnViaInputClick;
		public event EventHandler OnRefreshClick;
		public event EventHandler OnReturnTripClick;
		public event EventHandler OnRemoveViaClick;
		public event EventHandler OnSearchClick;
		private TripHeaderViewType _headerViewType;
		/// <summary>
		/// When true, Init builds the default layout even for a result page. Edit_Tapped sets it;
		/// any ReInit with resetLayoutMode clears it.
		/// </summary>
		private bool _forceDefaultLayout = false;

		public TripHeaderViewType HeaderViewType
		{
			get => _headerViewType;
			// Raises OnHeaderViewTypeChanged only on an actual change. Init assigning the same
			// type again during a rebuild is silent.
			set
			{
				if (_headerViewType != value)
				{
					_headerViewType = value;
					OnHeaderViewTypeChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Layout creation happens here, so subclass overrides of Init and the create/layout
		/// methods run before the subclass constructor body.
		/// </summary>
		public TripPageHeaderView(TripPageType tripPageType)
		{
			_tripType = tripPageType;
			// The as-cast leaves Style null if the resource exists with another type.
			Style = Application.Current.Resources["Xamarin.Forms.Grid"] as Style;
			Init();
			UpdateTime();
		}

		/// <summary>
		/// The create methods must run before the layout methods, because the layout methods place
		/// the controls the create methods assign to fields.
		/// </summary>
		protected virtual void Init()
		{
			if (_tripType.Equals(TripPageType.TripPage) || _forceDefaultLayout)
			{
				CreateDefaultHeaderViews();
				InitDefaultHeaderLayout();
				HeaderViewType = TripHeaderViewType.Default;
			}
			else
			{
				CreateSummaryHeaderViews();
				InitSummaryHeaderLayout();
				HeaderViewType = TripHeaderViewType.Summary;
			}
		}

		/// <summary>
		/// Every child and control is recreated, so references to the old inputs or labels held
		/// elsewhere stop reflecting the header. Without resetLayoutMode, a forced default layout
		/// stays in place.
		/// </summary>
		public virtual void ReInit(bool resetLayoutMode = false)
		{
			if (resetLayoutMode)
			{
				_forceDefaultLayout = false;
			}

			// Only outer rows are cleared; the outer grid gets no column definitions, so none need
			// resetting.
			Children.Clear();
			RowDefinitions.Clear();
			Init();
			// SetVias with null or an empty list ends in ResetVia. A via row opened with
			// AddVia_Tapped but never filled therefore collapses again here.
			SetOrigin(_lastOrigin);
			SetDestination(_lastDestination);
			SetVias(_lastVias);
			Update();
		}

		/// <summary>
		/// A single star row holds _summaryGrid. Inside it, rows 0 and 6 are 3 and 6 pixel spacers,
		/// and rows 1 to 5 hold origin, destination, via, date/time and changed settings.
		/// </summary>
		protected virtual void InitSummaryHeaderLayout()
		{
			RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});

			_summaryGrid = new Grid
			{
				BackgroundColor = (Color) Application.Current.Resources["PrimaryColor"]
			};
			// Add tap event for edit
			var tap = new TapGestureRecognizer();
			// Makes the whole summary area a tap target for switching to the editable layout, in
			// addition to the edit icon.
			tap.Tapped += Edit_Tapped;
			_summaryGrid.GestureRecognizers.Add(tap);

			// Column 0 holds the labels, column 1 (default width) the values, and column 2 a
			// 40-pixel strip for the edit icon.
			_summaryGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			_summaryGrid.ColumnDefinitions.Add(new ColumnDefinition());
			_summaryGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(40, GridUnitType.Absolute)
			});
			_summaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(3, GridUnitType.Absolute)
			});
			_summaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			_summaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			_summaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			_summaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			_summaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			_summaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(6, GridUnitType.Absolute)
			});

			// Children.Add(view, column, row) places one cell. The four-argument form takes left,
			// right, top and bottom with exclusive right and bottom ends.
			_summaryGrid.Children.Add(_originLabel, 0, 1);
			_summaryGrid.Children.Add(_origin, 1, 1);
			// Columns 2 to 3 and rows 1 to 3, exclusive, so the edit icon spans the origin and
			// destination rows in column 2.
			_summaryGrid.Children.Add(_editContainer, 2, 3, 1, 3);
			_summaryGrid.Children.Add(_destinationLabel, 0, 2);
			_summaryGrid.Children.Add(_destination, 1, 2);
			_summaryGrid.Children.Add(_viaLabel, 0, 3);
			_summaryGrid.Children.Add(_via, 1, 3);
			_summaryGrid.Children.Add(_dateTimeLabel, 0, 4);
			_summaryGrid.Children.Add(_dateTime, 1, 4);
			_summaryGrid.Children.Add(_changedSettingsLabel, 0, 5);
			// Columns 1 to 3 and rows 5 to 6, exclusive, so the settings text also takes the edit
			// column.
			_summaryGrid.Children.Add(_changedSettings, 1, 3, 5, 6);
			Children.Add(_summaryGrid);
		}

		/// <summary>
		/// Builds one label/value pair per summary row. The value labels are single-line and
		/// truncated at the tail, so long stop names do not grow the header.
		/// </summary>
		protected void CreateSummaryHeaderViews()
		{
			_originLabel = new Label
			{
				Text = I18n.Get("OriginLabel"),
				Margin = EvletroThickness.Thickness(16, 0, 8, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				TextColor = (Color) Application.Current.Resources["ToolbarElementColor"],
				LineBreakMode = LineBreakMode.NoWrap
			};
			_originLabel.SetAutomationProperties(_tripType.ToString() + ".Label.Origin", null, null);
			_origin = new Label
			{
				Text = "",
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = EvletroThickness.Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				FontAttributes = FontAttributes.Bold,
				TextColor = (Color) Application.Current.Resources["PrimaryTextColor"]
			};
			_destinationLabel = new Label
			{
				Text = I18n.Get("DestinationLabel"),
				Margin = EvletroThickness.Thickness(16, 0, 8, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				TextColor = (Color) Application.Current.Resources["ToolbarElementColor"],
				LineBreakMode = LineBreakMode.NoWrap
			};
			_destinationLabel.SetAutomationProperties(_tripType.ToString() + ".Label.Destination", null, null);
			_destination = new Label
			{
				Text = "",
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = EvletroThickness.Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				FontAttributes = FontAttributes.Bold,
				TextColor = (Color) Application.Current.Resources["PrimaryTextColor"]
			};
			// The via pair starts hidden; AddViaControls or SetViaVisibility reveals it when vias
			// exist.
			_viaLabel = new Label
			{
				Text = I18n.Get("ViaLabel"),
				Margin = EvletroThickness.Thickness(16, 0, 8, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				TextColor = (Color) Application.Current.Resources["ToolbarElementColor"],
				LineBreakMode = LineBreakMode.NoWrap,
				IsVisible = false
			};
			_viaLabel.SetAutomationProperties(_tripType.ToString() + ".Label.Destination", null, null);
			_via = new Label
			{
				Text = "",
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = EvletroThickness.Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				FontAttributes = FontAttributes.Bold,
				TextColor = (Color) Application.Current.Resources["PrimaryTextColor"],
				IsVisible = false
			};
			_dateTimeLabel = new Label
			{
				Text = I18n.Get("TripResultPage_DateTimeLabel"),
				Margin = EvletroThickness.Thickness(16, 0, 8, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				TextColor = (Color) Application.Current.Resources["ToolbarElementColor"],
				LineBreakMode = LineBreakMode.NoWrap
			};
			// This initial date-only text is replaced by UpdateTime, which the constructor calls
			// right after Init.
			_dateTime = new Label
			{
				Text = DateTimeHelper.GetDateString(DateTimeHelper.Now()),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = EvletroThickness.Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				FontAttributes = FontAttributes.Bold,
				TextColor = (Color) Application.Current.Resources["PrimaryTextColor"]
			};
			// ExcludedLines is read from global state at creation, so a changed exclusion shows
			// only after the next rebuild.
			_changedSettingsView = new ChangedSettingsView
			{
				Margin = EvletroThickness.Thickness(18, 0, 18, 0),
				TextColor = (Color) Application.Current.Resources["ToolbarElementColor"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ExcludedLines = GetExcludedLines()
			};
			// Ausschluss einer Linie

			var changedSettings = _changedSettingsView.GetChangedSettingsText(false, true);
			// Label and value share one visibility rule, so an empty settings text hides the whole
			// row.
			_changedSettingsLabel = new Label
			{
				Text = I18n.Get("ChangedSettings_LabelShort"),
				Margin = EvletroThickness.Thickness(16, 0, 8, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				TextColor = (Color) Application.Current.Resources["ToolbarElementColor"],
				LineBreakMode = LineBreakMode.NoWrap,
				IsVisible = !string.IsNullOrEmpty(changedSettings)
			};
			_changedSettings = new Label
			{
				Text = changedSettings,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = EvletroThickness.Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				FontAttributes = FontAttributes.Bold,
				TextColor = (Color) Application.Current.Resources["PrimaryTextColor"],
				IsVisible = !string.IsNullOrEmpty(changedSettings)
			};
			// Taken from a virtual method so subclasses can supply another edit image.
			var editImage = GetEditImage();
			_editContainer = new ContentView
			{
				Margin = EvletroThickness.Thickness(8, 0, 8, 0),
				VerticalOptions = LayoutOptions.Center,
				Content = editImage
			};
			var tap = new TapGestureRecognizer();
			tap.Tapped += Edit_Tapped;
			_editContainer.GestureRecognizers.Add(tap);
		}

		/// <summary>
		/// A 30-by-30 image with its own automation id and an accessible name taken from the
		/// localized edit text.
		/// </summary>
		protected virtual Image GetEditImage()
		{
			var editImage = new Image
			{
				WidthRequest = 30,
				HeightRequest = 30,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Source = ImageHelper.GetImageSource("toolbar_edit")
			};
			editImage.SetAutomationProperties(_tripType.ToString() + ".Image.DefaultLayout", I18n.Get("Accessibility_Edit"));
			return editImage;
		}

		/// <summary>
		/// The primary grid lands in outer row 0 and the secondary grid in outer row 1, both
		/// created by AddPrimaryGrid.
		/// </summary>
		protected virtual void InitDefaultHeaderLayout()
		{
			AddPrimaryGrid();
			AddSecondaryGrid();
		}

		/// <summary>
		/// Also colors the outer grid itself, so the area behind both rows uses the primary color.
		/// </summary>
		protected virtual void AddPrimaryGrid()
		{
			BackgroundColor = (Color) Application.Current.Resources["PrimaryColor"];
			// Two equal star rows: row 0 for the input grid, row 1 for the date/time and action
			// row.
			RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			_primaryGrid = new Grid
			{
				BackgroundColor = (Color) Application.Current.Resources["PrimaryColor"]
			};
			// Rows 0 and 5 are 3-pixel spacers. Rows 1 to 4 hold origin, destination, the optional
			// via input and the changed-settings view.
			_primaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(3, GridUnitType.Absolute)
			});
			_primaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			_primaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			_primaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			_primaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			_primaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(3, GridUnitType.Absolute)
			});

			// Auto-width labels, star-width inputs, and a fixed 40-pixel icon column on the right.
			_primaryGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = GridLength.Auto
			});
			_primaryGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			_primaryGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(40, GridUnitType.Absolute)
			});

			_primaryGrid.Children.Add(_originLabel, 0, 1);
			_primaryGrid.Children.Add(OriginPointInput, 1, 1);
			//also add swap views here
			if (_returnTripImageContainer != null)
			{
				// The row end is exclusive. With vias allowed, 2 confines the swap icon to the
				// origin row, because the add-via icon takes column 2 of the destination row.
				// Without vias, 3 centers it across both rows.
				var returnTripRowEnd = 2;
				if (!IsViaAvailable())
				{
					returnTripRowEnd = 3;
				}

				// Marks the swap icon as its own accessible element so screen readers can reach
				// it.
				_returnTripImageContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				_primaryGrid.Children.Add(_returnTripImageContainer, 2, 3, 1, returnTripRowEnd);
			}

			_primaryGrid.Children.Add(_destinationLabel, 0, 2);
			_primaryGrid.Children.Add(DestinationPointInput, 1, 2);

			if (_addViaImageContainer != null)
			{
				_primaryGrid.Children.Add(_addViaImageContainer, 2, 2);
			}

			// Because this work may be queued, the via controls can enter the grid after the rest
			// of this method has run.
			MainThreadHelper.InvokeOnMainThread(() =>
			{
				// This has to be done on the MainThread so if the container gets modified during an active layout pass
				// it doesnt crash.
				if (IsViaAvailable())
				{
					_primaryGrid.Children.Add(_viaLabel, 0, 3);
					_primaryGrid.Children.Add(ViaPointInput, 1, 3);
					if (_removeViaImageContainer != null)
					{
						_primaryGrid.Children.Add(_removeViaImageContainer, 2, 3);
					}
				}
			});
			// Columns 0 to 3 and rows 4 to 5, exclusive: the changed-settings view spans the full
			// width of row 4.
			_primaryGrid.Children.Add(_changedSettingsView, 0, 3, 4, 5);
			Children.Add(_primaryGrid);
		}

		/// <summary>
		/// A secondary-colored row with 3-pixel spacers around one star row. The date/time button
		/// sits on the left and an optional search or refresh control on the right.
		/// </summary>
		protected virtual void AddSecondaryGrid()
		{
			var secondaryGrid = new Grid
			{
				BackgroundColor = (Color) Application.Current.Resources["SecondaryColor"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(12, 0)
			};


			secondaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(3, GridUnitType.Absolute)
			});
			secondaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			secondaryGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(3, GridUnitType.Absolute)
			});

			// Column 0 uses the default definition and column 1 a star width. The search and
			// refresh views position themselves into row 1, column 1.
			secondaryGrid.ColumnDefinitions.Add(new ColumnDefinition());
			secondaryGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});

			secondaryGrid.Children.Add(_dateTimeButton, 0, 1);
			// With automatic calculation, only a result page gets a header refresh, and only while
			// refresh is not in the toolbar; the trip page gets no button. Without it, the trip
			// page gets a search button and a result page gets the same conditional refresh.
			if (AppConfig.Instance.TripCalculation_StartAutomatically)
			{
				if (!_tripType.Equals(TripPageType.TripPage) && !AppConfig.Instance.DeparturesAndTrips_ShowRefreshInToolbar)
				{
					secondaryGrid.Children.Add(GetRefreshView());
				}
			}
			else
			{
				if (_tripType.Equals(TripPageType.TripPage))
				{
					secondaryGrid.Children.Add(GetSearchView());
				}
				else if (!AppConfig.Instance.DeparturesAndTrips_ShowRefreshInToolbar)
				{
					secondaryGrid.Children.Add(GetRefreshView());
				}
			}

			// Places the secondary grid in outer row 1, column 0.
			Children.Add(secondaryGrid, 0, 1);
		}

		/// <summary>
		/// Creates the editable controls and wires their events to the handlers below. Each icon
		/// sits in a ContentView that carries its margin, tap gesture and automation data.
		/// </summary>
		protected virtual void CreateDefaultHeaderViews()
		{
			_originLabel = new Label
			{
				Text = I18n.Get("OriginLabel"),
				Margin = EvletroThickness.Thickness(16, 0, 0, 4),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				TextColor = (Color) Application.Current.Resources["ToolbarElementColor"],
				LineBreakMode = LineBreakMode.NoWrap
			};
			_originLabel.SetAutomationProperties(_tripType.ToString() + ".Label.Origin", null, null);
			// Only the origin input offers the current-position shortcut; destination and via
			// disable it.
			OriginPointInput = new OdvInputView(OdvInputView.OdvInputType.Origin)
			{
				Margin = EvletroThickness.Thickness(20, 0, 0, 8),
				Odv = null,
				CurrentPositionImageVisible = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			OriginPointInput.OnClick += OriginInput_OnClick;
			OriginPointInput.OnCurrentPositionClick += OriginInput_OnCurrentPositionClick;

			// The swap icon's tap runs ReturnTrip_Tapped, which exchanges origin and destination.
			var returnTripImage = new Image
			{
				WidthRequest = 30,
				HeightRequest = 30,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Source = ImageHelper.GetImageSource("toolbar_swap")
			};
			_returnTripImageContainer = new ContentView
			{
				Margin = EvletroThickness.Thickness(8, 0, 8, 0),
				VerticalOptions = LayoutOptions.Center,
				Content = returnTripImage
			};
			_returnTripImageContainer.SetAutomationProperties(_tripType.ToString() + ".Image.ReturnTrip", I18n.Get("Accessibility_ReturnTrip"));
			var tap = new TapGestureRecognizer();
			tap.Tapped += ReturnTrip_Tapped;
			_returnTripImageContainer.GestureRecognizers.Add(tap);

			_destinationLabel = new Label
			{
				Text = I18n.Get("DestinationLabel"),
				Margin = EvletroThickness.Thickness(16, 0, 0, 4),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				TextColor = (Color) Application.Current.Resources["ToolbarElementColor"],
				LineBreakMode = LineBreakMode.NoWrap
			};
			_destinationLabel.SetAutomationProperties(_tripType.ToString() + ".Label.Destination", null, null);
			DestinationPointInput = new OdvInputView(OdvInputView.OdvInputType.Destination)
			{
				Margin = EvletroThickness.Thickness(20, 0, 0, 8),
				Odv = null,
				CurrentPositionImageVisible = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			DestinationPointInput.OnClick += DestinationInput_OnClick;

			// Both image and container start hidden when no via points are allowed, for example
			// when the allowed count is 0.
			var addViaImage = new Image
			{
				WidthRequest = 30,
				HeightRequest = 30,
				IsVisible = IsViaAvailable(),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Source = ImageHelper.GetImageSource("toolbar_add_via")
			};
			_addViaImageContainer = new ContentView
			{
				IsVisible = IsViaAvailable(),
				Margin = EvletroThickness.Thickness(8, 0, 8, 0),
				VerticalOptions = LayoutOptions.Center,
				Content = addViaImage
			};
			_addViaImageContainer.SetAutomationProperties(_tripType.ToString() + ".Image.AddVia", I18n.Get("Accessibility_AddVia"));
			tap = new TapGestureRecognizer();
			tap.Tapped += AddVia_Tapped;
			_addViaImageContainer.GestureRecognizers.Add(tap);

			_viaLabel = new Label
			{
				Text = I18n.Get("ViaLabel"),
				Margin = EvletroThickness.Thickness(16, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				TextColor = (Color) Application.Current.Resources["ToolbarElementColor"],
				LineBreakMode = LineBreakMode.NoWrap
			};
			_viaLabel.SetAutomationProperties(_tripType.ToString() + ".Label.Via", null, null);
			// Its visibility is not set here; SetVias, ResetVia or AddViaControls decide it once
			// vias are known.
			ViaPointInput = new OdvInputView(OdvInputView.OdvInputType.Via)
			{
				Margin = EvletroThickness.Thickness(20, 0, 0, 8),
				HintText = I18n.Get("Via_Input_Hint"),
				CurrentPositionImageVisible = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			ViaPointInput.OnClick += ViaInput_Tapped;

			var removeViaImage = new Image
			{
				WidthRequest = 30,
				HeightRequest = 30,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Source = ImageHelper.GetImageSource("toolbar_close_via")
			};
			// Hidden until a via row is shown, because removing a via makes sense only then.
			_removeViaImageContainer = new ContentView
			{
				IsVisible = false,
				Margin = EvletroThickness.Thickness(8, 0, 8, 0),
				VerticalOptions = LayoutOptions.Center,
				Content = removeViaImage
			};
			_removeViaImageContainer.SetAutomationProperties(_tripType.ToString() + ".Image.RemoveVia", I18n.Get("Accessibility_RemoveVia"));
			tap = new TapGestureRecognizer();
			tap.Tapped += RemoveVia_Tapped;
			_removeViaImageContainer.GestureRecognizers.Add(tap);
			// Clicks on this view are forwarded unchanged through OnChangedSettingsViewClick, with
			// no rebuild.
			_changedSettingsView = new ChangedSettingsView
			{
				Margin = EvletroThickness.Thickness(18, 0, 18, 0),
				TextColor = (Color) Application.Current.Resources["ToolbarElementColor"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ExcludedLines = GetExcludedLines()
			};
			_changedSettingsView.SetAutomationProperties(_tripType.ToString() + ".View.ChangedSettings");
			_changedSettingsView.OnClick += ChangedSettingsView_OnClick;

			// Created through DateTimeButton's factory and set for trip searches with a
			// departure/arrival choice.
			_dateTimeButton = DateTimeButton.CreateInstance();
			_dateTimeButton.Purpose = DateTimePickerPage.Purpose.Trips;
			_dateTimeButton.VerticalOptions = LayoutOptions.FillAndExpand;
			_dateTimeButton.TextColor = (Color) Application.Current.Resources["SecondaryTextColor"];
			_dateTimeButton.SetAutomationProperties(_tripType.ToString() + ".View.DateTime");
			_dateTimeButton.IsDepArrChoiceEnabled = true;
		}

		/// <summary>
		/// Builds an icon-plus-label button whose whole area is tappable and reported to screen
		/// readers as a single element.
		/// </summary>
		protected virtual View GetSearchView()
		{
			var container = new Grid();
			container.VerticalOptions = LayoutOptions.Center;
			container.Padding = new Thickness(10, 4, 10, 4);
			container.BackgroundColor = (Color) Application.Current.Resources["TripAndDepartureSearchBackgroundColor"];
			// The accessible name is the localized "Search" text joined directly to the localized
			// button-role suffix, with no separator added here.
			container.SetAutomationProperties(null, I18n.Get("Search") + I18n.Get("Accessibility_Role_Button"));
			container.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			container.ColumnDefinitions.Add(new ColumnDefinition() {Width = GridLength.Auto});
			container.ColumnDefinitions.Add(new ColumnDefinition() {Width = GridLength.Auto});
			container.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Auto});

			var image = new Image()
			{
				HeightRequest = 16,
				WidthRequest = 16,
				VerticalOptions = LayoutOptions.Center,
				Source = ImageHelper.GetImageSource("toolbar_search_manual")
			};
			image.SetAutomationProperties(_tripType.ToString() + ".View.Image.Search");

			var label = new Label()
			{
				Text = I18n.Get("Search"),
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				TextColor = (Color) Application.Current.Resources["ToolbarElementColor"],
				VerticalOptions = LayoutOptions.Center,
				Margin = EvletroThickness.Thickness(6, 0, 0, 0)
			};
			label.SetAutomationProperties(_tripType.ToString() + ".View.Label.Search");
			container.Children.Add(image, 0, 0);
			container.Children.Add(label, 1, 0);

			var gesture = new TapGestureRecognizer();
			gesture.Tapped += (s, e) => { FireOnSearchClick(); };
			container.GestureRecognizers.Add(gesture);

			// Attached row and column values let the caller use Children.Add(view) without
			// coordinates and still land in row 1, column 1.
			container.SetValue(Grid.RowProperty, 1);
			container.SetValue(Grid.ColumnProperty, 1);
			return container;
		}

		/// <summary>
		/// Raises OnSearchClick with this header as sender.
		/// </summary>
		protected void FireOnSearchClick()
		{
			OnSearchClick?.Invoke(this, EventArgs.Empty);
		}


		/// <summary>
		/// A padded 16-pixel reload icon; tapping it runs Refresh_Tapped.
		/// </summary>
		protected virtual View GetRefreshView()
		{
			// Uses the header-specific reload image and falls back to the toolbar image when the
			// helper returns null for the first name.
			Image refreshImage = new Image
			{
				HeightRequest = 16,
				WidthRequest = 16,
				VerticalOptions = LayoutOptions.Center,
				Source = ImageHelper.GetImageSource("header_reload") ?? ImageHelper.GetImageSource("toolbar_reload")
			};

			ContentView refreshImageContainer = new ContentView()
			{
				Padding = new Thickness(6),
				Content = refreshImage,
			};

			var gesture = new TapGestureRecognizer();
			gesture.Tapped += Refresh_Tapped;
			refreshImageContainer.GestureRecognizers.Add(gesture);
			// Same placement trick as the search view: row 1, column 1 of the secondary grid.
			refreshImageContainer.SetValue(Grid.RowProperty, 1);
			refreshImageContainer.SetValue(Grid.ColumnProperty, 1);
			refreshImageContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			refreshImageContainer.SetAutomationProperties(_tripType.ToString() + ".View.Image.Refresh", I18n.Get("Refresh")+I18n.Get("Accessibility_Role_Button"));
			return refreshImageContainer;
		}

		/// <summary>
		/// True for any configured via allowance above zero. A value of 0 or less hides the add-via
		/// icon and keeps the via row out of the primary grid.
		/// </summary>
		protected bool IsViaAvailable()
		{
			if (AppConfig.Instance.TripCalculation_NumberOfAllowedViaPoints > 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Shows the via controls of whichever layout exists and hides the add icon, also removing
		/// it from the accessibility tree. The null checks let it run in either layout.
		/// </summary>
		public virtual void AddViaControls()
		{
			if (_addViaImageContainer != null)
			{
				_addViaImageContainer.IsVisible = false;
				_addViaImageContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
			}

			if (ViaPointInput != null)
			{
				ViaPointInput.IsVisible = true;
			}

			if (_viaLabel != null)
			{
				_viaLabel.IsVisible = true;
			}

			if (_removeViaImageContainer != null)
			{
				_removeViaImageContainer.IsVisible = true;
				_removeViaImageContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			}

			if (_via != null)
			{
				_via.IsVisible = true;
			}
		}

		/// <summary>
		/// Clears the via input and the remembered vias, then lets SetViaVisibility hide the via
		/// controls and restore the add icon when vias are allowed.
		/// </summary>
		public void ResetVia()
		{
			if (ViaPointInput != null)
			{
				ViaPointInput.Odv = null;
			}

			IsViaShown = false;
			if (_lastVias != null)
			{
				_lastVias = null;
			}

			SetViaVisibility();
		}

		/// <summary>
		/// Applies IsViaShown to every via control that exists. The remove icon and add icon are
		/// mutually exclusive in both visibility and accessibility.
		/// </summary>
		protected virtual void SetViaVisibility()
		{
			if (_removeViaImageContainer != null)
			{
				if (IsViaShown)
				{
					_removeViaImageContainer.IsVisible = true;
					_removeViaImageContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				}
				else
				{
					_removeViaImageContainer.IsVisible = false;
					_removeViaImageContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
				}
			}

			if (_viaLabel != null)
			{
				if (IsViaShown)
				{
					_viaLabel.IsVisible = true;
				}
				else
				{
					_viaLabel.IsVisible = false;
				}
			}

			// When vias are neither shown nor allowed, the add icon keeps its current state, which
			// is hidden from creation in that case.
			if (_addViaImageContainer != null)
			{
				if (IsViaShown)
				{
					_addViaImageContainer.IsVisible = false;
					_addViaImageContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
				}
				else if (IsViaAvailable())
				{
					_addViaImageContainer.IsVisible = true;
					_addViaImageContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				}
			}

			if (ViaPointInput != null)
			{
				if (IsViaShown)
				{
					ViaPointInput.IsVisible = true;
				}
				else
				{
					ViaPointInput.IsVisible = false;
				}
			}

			if (_via != null)
			{
				if (IsViaShown)
				{
					_via.IsVisible = true;
				}
				else
				{
					_via.IsVisible = false;
				}
			}
		}

		/// <summary>
		/// Nothing happens without a subscriber. With one, the header first rebuilds with the
		/// layout reset, then forwards the original event args with the header as sender.
		/// </summary>
		protected void OriginInput_OnCurrentPositionClick(object sender, EventArgs e)
		{
			if (OnCurrentPositionClick != null)
			{
				ReInit(resetLayoutMode: true);
				OnCurrentPositionClick(this, e);
			}
		}

		/// <summary>
		/// Same pattern as the current-position handler: rebuild with the layout reset, then raise
		/// the event.
		/// </summary>
		protected void OriginInput_OnClick(object sender, EventArgs e)
		{
			if (OnOriginInputClick != null)
			{
				ReInit(resetLayoutMode: true);
				// Acts on the OriginPointInput current after the rebuild, so the views are taken
				// out of the accessibility tree while the origin is being picked.
				OriginPointInput.RemoveViewsFromAccessibilityTree();
				OnOriginInputClick(this, e);
			}
		}

		/// <summary>
		/// The destination counterpart of OriginInput_OnClick.
		/// </summary>
		protected void DestinationInput_OnClick(object sender, EventArgs e)
		{
			if (OnDestinationInputClick != null)
			{
				ReInit(resetLayoutMode: true);
				OriginPointInput.RemoveViewsFromAccessibilityTree();
				OnDestinationInputClick(this, e);
			}
		}

		/// <summary>
		/// Rebuilds with the layout reset and then raises OnViaInputClick, again only when a
		/// subscriber exists.
		/// </summary>
		protected void ViaInput_Tapped(object sender, EventArgs e)
		{
			if (OnViaInputClick != null)
			{
				ReInit(resetLayoutMode: true);
				OnViaInputClick(this, e);
			}
		}

		/// <summary>
		/// Exchanges the stops and mirrors the result into the _last fields, so the following
		/// rebuild restores the swapped state. The exchange happens even without a subscriber; only
		/// the rebuild and event need one.
		/// </summary>
		protected void ReturnTrip_Tapped(object sender, EventArgs e)
		{
			// With neither stop set there is nothing to swap, so no rebuild and no event occur.
			if ((OriginPointInput.Odv == null) && (DestinationPointInput.Odv == null))
			{
				return;
			}

			// A single stop moves to the other side. For example, origin A with no destination
			// becomes no origin and destination A.
			if ((OriginPointInput.Odv != null) && (DestinationPointInput.Odv == null))
			{
				DestinationPointInput.Odv = OriginPointInput.Odv;
				OriginPointInput.Odv = null;
				_lastDestination = DestinationPointInput.Odv;
				_lastOrigin = null;
			}
			else if ((OriginPointInput.Odv == null) && (DestinationPointInput.Odv != null))
			{
				OriginPointInput.Odv = DestinationPointInput.Odv;
				DestinationPointInput.Odv = null;
				_lastDestination = null;
				_lastOrigin = OriginPointInput.Odv;
			}
			else
			{
				// With both stops set they are exchanged through a temporary: origin A and
				// destination B become origin B and destination A.
				Odv tmp = OriginPointInput.Odv;

				OriginPointInput.Odv = DestinationPointInput.Odv;
				DestinationPointInput.Odv = tmp;
				_lastOrigin = OriginPointInput.Odv;
				_lastDestination = DestinationPointInput.Odv;
			}

			// The rebuild replays the new _lastOrigin and _lastDestination into fresh inputs
			// before subscribers are told.
			if (OnReturnTripClick != null)
			{
				ReInit(resetLayoutMode: true);
				OnReturnTripClick(this, e);
			}
		}

		/// <summary>
		/// Only reveals the empty via row; no event is raised until the via input itself is tapped.
		/// </summary>
		protected void AddVia_Tapped(object sender, EventArgs e)
		{
			IsViaShown = true;
			AddViaControls();
		}

		/// <summary>
		/// Clears the via, notifies subscribers, and then always rebuilds with the layout reset,
		/// whether or not anyone subscribed.
		/// </summary>
		protected void RemoveVia_Tapped(object sender, EventArgs e)
		{
			IsViaShown = false;
			ResetVia();
			if (OnRemoveViaClick != null)
			{
				OnRemoveViaClick(this, e);
			}

			ReInit(resetLayoutMode: true);
		}

		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void Pause()
		{
		}

		/// <summary>
		/// Refreshes the date/time display first, then the changed-settings display.
		/// </summary>
		public virtual void Update()
		{
			UpdateTime();
			UpdateChangedSettings();
		}

		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void HandleOnAppearing()
		{
		}

		/// <summary>
		/// Runs on the main thread because it changes control text and visibility.
		/// </summary>
		public void UpdateChangedSettings()
		{
			MainThreadHelper.InvokeOnMainThread(() =>
			{
				// The default layout lets the view update itself. The summary layout copies the
				// short text into its own label pair instead.
				if (HeaderViewType.Equals(TripHeaderViewType.Default))
				{
					_changedSettingsView?.UpdateTextAndVisibility();
				}
				else if (HeaderViewType.Equals(TripHeaderViewType.Summary))
				{
					if (_changedSettings != null)
					{
						// Relies on _changedSettingsView, which both create methods assign. An
						// empty result hides the settings label and value together.
						_changedSettings.Text = _changedSettingsView.GetChangedSettingsText(false, true);
						if (!string.IsNullOrEmpty(_changedSettings.Text))
						{
							_changedSettingsLabel.IsVisible = true;
							_changedSettings.IsVisible = true;
						}
						else
						{
							_changedSettingsLabel.IsVisible = false;
							_changedSettings.IsVisible = false;
						}
					}
				}
			});
		}

		/// <summary>
		/// Rebuilds with the layout reset and raises OnRefreshClick, only when a subscriber exists.
		/// </summary>
		protected void Refresh_Tapped(object sender, EventArgs e)
		{
			if (OnRefreshClick != null)
			{
				ReInit(resetLayoutMode: true);
				OnRefreshClick(this, e);
			}
		}

		/// <summary>
		/// Switches the header to the editable layout. The rebuild runs on the main thread because
		/// it replaces the grid's children.
		/// </summary>
		protected void Edit_Tapped(object sender, EventArgs e)
		{
			// Set before ReInit, which is called without resetLayoutMode. Init then builds the
			// default layout even on a result page, and the type change to Default fires
			// OnHeaderViewTypeChanged before OnEditClick.
			_forceDefaultLayout = true;
			MainThreadHelper.InvokeOnMainThread(() =>
			{
				ReInit();
				OnEditClick?.Invoke(this, EventArgs.Empty);
			});
		}

		/// <summary>
		/// Forwards the click unchanged with the original sender and args; the layout is left as it
		/// is.
		/// </summary>
		protected void ChangedSettingsView_OnClick(object sender, EventArgs e)
		{
			if (OnChangedSettingsViewClick != null)
			{
				OnChangedSettingsViewClick(this, e);
			}
		}

		/// <summary>
		/// Forgets the remembered stops before raising OnClearClick, so a rebuild triggered by a
		/// subscriber shows empty fields.
		/// </summary>
		protected void InvokeClearClicked()
		{
			_lastOrigin = null;
			_lastDestination = null;
			_lastVias = null;
			OnClearClick?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises OnSearchClick in the same way as FireOnSearchClick.
		/// </summary>
		protected void InvokeSearchClicked()
		{
			OnSearchClick?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Remembers the stop for later rebuilds and writes it into every control that currently
		/// exists: the input in the default layout, the value label in the summary layout.
		/// </summary>
		public virtual void SetOrigin(Odv odv)
		{
			_lastOrigin = odv;
			if (OriginPointInput != null)
			{
				OriginPointInput.Odv = odv;
			}

			if (_origin != null)
			{
				// A null Odv sets the label text to null, which shows as empty.
				_origin.Text = odv?.FullName;
			}

			UpdateAccesibilityText();
		}

		/// <summary>
		/// The destination counterpart of SetOrigin.
		/// </summary>
		public void SetDestination(Odv odv)
		{
			_lastDestination = odv;
			if (DestinationPointInput != null)
			{
				DestinationPointInput.Odv = odv;
			}

			if (_destination != null)
			{
				_destination.Text = odv?.FullName;
			}

			UpdateAccesibilityText();
		}

		/// <summary>
		/// Returns whether at least one via exists. The input shows only the first via, while the
		/// summary label lists all of them.
		/// </summary>
		public bool SetVias(List<ViaPoint> vias)
		{
			_lastVias = vias;
			// Null and an empty list both count as having no vias.
			bool hasVias = vias != null && vias.Count > 0;

			if (hasVias)
			{
				AddViaControls();
			}

			if (ViaPointInput != null)
			{
				if (!hasVias)
				{
					ViaPointInput.Odv = null;
				}
				else
				{
					// Only the first via point is editable in the default layout; any further
					// points appear only in the summary label.
					ViaPointInput.Odv = vias[0].Point;
				}
			}

			if (_via != null)
			{
				// Joins the full names with ", ", so vias A, B and C read "A, B, C". An empty list
				// clears the text, while null leaves it untouched.
				if (vias != null)
				{
					_via.Text = "";
					for (int i = 0; i < vias.Count; i++)
					{
						_via.Text += vias[i].Point.FullName;
						if (i < vias.Count - 1)
						{
							_via.Text += ", ";
						}
					}
				}
			}

			UpdateAccesibilityText();
			// ResetVia also sets _lastVias to null, so an empty list is remembered as null.
			if (!hasVias)
			{
				ResetVia();
			}

			return hasVias;
		}

		/// <summary>
		/// Before any summary layout exists, the origin and destination inputs are put back into
		/// the accessibility tree. Otherwise the summary grid becomes a single element read from a
		/// localized template.
		/// </summary>
		public void UpdateAccesibilityText()
		{
			if (_summaryGrid == null)
			{
				OriginPointInput.AddViewsToAccessibilityTree();
				DestinationPointInput.AddViewsToAccessibilityTree();
				return;
			}

			// Each placeholder token is paired with the current text of its label; a missing
			// control contributes an empty string.
			var replacements = new Dictionary<string, string>()
			{
				{"-origin-", _origin != null ? _origin.Text : ""},
				{"-destination", _destination != null ? _destination.Text : ""},
				{"-via", _via != null ? _via.Text : ""},
				{"-isdep-", _dateTimeLabel != null ? _dateTimeLabel.Text : ""},
				{"-datetime-", _dateTime != null ? _dateTime.Text : ""},
				{"-settings-", _changedSettings != null ? _changedSettings.Text : ""}
			};
			var text = I18n.Get("Accessibility_Template_TripPageCompactHeaderView", replacements);

			// Marks the grid as accessible and gives it the filled template as its name and the
			// localized tap hint as its hint.
			_summaryGrid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			_summaryGrid.SetAutomationProperties(null, text, I18n.Get("Accessibility_TapToChangeHint"));
		}

		/// <summary>
		/// Updates the button and the summary date/time labels from the global date/time setting,
		/// then refreshes the summary's accessibility text.
		/// </summary>
		public virtual void UpdateTime()
		{
			MainThreadHelper.CheckedInvokeOnMainThread(() =>
			{
				_dateTimeButton?.RefreshButtonContent();

				// A direct cast: a missing value gives null, while a stored value of another type
				// throws.
				var gdmTimeValue = (DateTimeSetting) GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
				if (_dateTimeLabel != null)
				{
					// A missing setting counts as departure, so the label reads "Departs" unless
					// an arrival search is set.
					if (gdmTimeValue == null || gdmTimeValue.IsDepart)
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
					// The global setting is passed on even when it is null.
					_dateTime.Text = DateTimeHelper.GetDateTimeString(gdmTimeValue);
				}

				UpdateAccesibilityText();
			}, false);
		}

		/// <summary>
		/// Wraps the line stored under the global without-line key in a one-element list for
		/// ChangedSettingsView.ExcludedLines.
		/// </summary>
		public List<Line> GetExcludedLines()
		{
			if (GlobalDataManager.Instance.HasGlobalValue(EvletroEventArgs.EvletroEventArgsAction.CALCULATETRIPWITHOUTLINE))
			{
				return new List<Line>()
				{
					(Line) GlobalDataManager.Instance.GetGlobalValue(EvletroEventArgs.EvletroEventArgsAction.CALCULATETRIPWITHOUTLINE)
				};
			}

			// Null, not an empty list, signals that no line is excluded.
			return null;
		}
	}
}
