/*
 * Builds a trip search header in which an inner grid holds an origin label and input, a
 * destination label and input, and an Apply button below them. The constructor must create these
 * views before laying them out, because the layout step adds the same fields to the grid. The
 * Origin and Destination setters also write into the input views. Setting either point shows it in
 * its input and stores it through GlobalDataManager under the matching stop-finder usage key.
 * Clicks on the inputs and taps on Apply are re-raised as this view's own events, with the header
 * as sender.
 */
using System;

using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Views;

using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.Trips
{
    public class TripWidgetHeaderView : Grid
    {
        private OdvInputView OriginPointInput { get; set; }

        private OdvInputView DestinationPointInput { get; set; }

        /// <summary>
        /// Protected so subclasses that override InitDefaultHeaderLayout can place or restyle the
        /// labels created in CreateDefaultHeaderViews.
        /// </summary>
        protected Label _destinationLabel;
        protected Label _originLabel;

        private Grid _saveButton;

        /// <summary>
        /// Writable so CreateInstance can build a subclass. Any type assigned must derive from
        /// TripWidgetHeaderView and have a public parameterless constructor.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripWidgetHeaderView);

        public static TripWidgetHeaderView CreateInstance()
        {
            return (TripWidgetHeaderView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        private Odv _origin;
        public Odv Origin
        {
            get { return _origin; }
            // Every assignment, including null or an unchanged value, updates the origin input and
            // overwrites the stored global origin. It does not call UpdateState, so callers must
            // call it to refresh the Apply button.
            set
            {
                _origin = value;
                OriginPointInput.Odv = value;

                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN, value);
            }
        }

        private Odv _destination;
        public Odv Destination
        {
            get { return _destination; }
            // Mirrors Origin, using the destination input and the destination usage key.
            set
            {
                _destination = value;
                DestinationPointInput.Odv = value;

                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION, value);
            }
        }

        /// <summary>
        /// Raised only from the origin input's current-position icon, because no such handler is
        /// wired on the destination input.
        /// </summary>
        public event EventHandler OnCurrentPositionClick;
        public event EventHandler OnOriginInputClick;

        public event EventHandler OnDestinationInputClick;

        public event EventHandler OnSaveClick;

        public TripWidgetHeaderView()
        {
            CreateDefaultHeaderViews();
            InitDefaultHeaderLayout();
        }

        protected virtual void InitDefaultHeaderLayout()
        {
            BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];

            // Two star rows share the height. The inner grid is added without a row index, so it
            // sits in row 0.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Grid grid = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"]
            };
            // The inner rows are a 3-unit strip at top and bottom around three equal star rows for
            // origin, destination and the Apply button.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Absolute) });

            // Column 0 is a fixed 53-unit label column. Column 1 is the default star-sized column
            // for the inputs and button. Column 2 is a fixed 12-unit right margin.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(53, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12, GridUnitType.Absolute) });
            
            grid.Children.Add(_originLabel,                     0, 1);            grid.Children.Add(OriginPointInput,                 1, 1);

            grid.Children.Add(_destinationLabel,                0, 2);            grid.Children.Add(DestinationPointInput,            1, 2);

            // The button sits in column 1 with HorizontalOptions End, so it lines up with the
            // right edge of the input column.
            grid.Children.Add(_saveButton,                      1, 3);

            Children.Add(grid);
        }

        protected void CreateDefaultHeaderViews()
        {
            _originLabel = new Label
            {
                Text = I18n.Get("OriginLabel"),
                Margin = EvletroThickness.Thickness(16, 0, 0, 4),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["ToolbarElementColor"],
                LineBreakMode = LineBreakMode.NoWrap
            };

            OriginPointInput = new OdvInputView(OdvInputView.OdvInputType.Origin)
            {
                Margin = EvletroThickness.Thickness(20, 0, 0, 8),
                Odv = null,
                CurrentPositionImageVisible = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Only the origin input forwards current-position clicks, matching the fact that
            // CurrentPositionImageVisible is true only on this input.
            OriginPointInput.OnClick += OriginInput_OnClick;
            OriginPointInput.OnCurrentPositionClick += OriginInput_OnCurrentPositionClick;



            _destinationLabel = new Label
            {
                Text = I18n.Get("DestinationLabel"),
                Margin = EvletroThickness.Thickness(16, 0, 0, 4),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["ToolbarElementColor"],
                LineBreakMode = LineBreakMode.NoWrap
            };

            DestinationPointInput = new OdvInputView(OdvInputView.OdvInputType.Destination)
            {
                Margin = EvletroThickness.Thickness(20, 0, 0, 8),
                Odv = null,
                CurrentPositionImageVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            DestinationPointInput.OnClick += DestinationInput_OnClick;

            //Save Button
            _saveButton = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(10, 4, 10, 4),
                BackgroundColor = (Color)Application.Current.Resources["TripAndDepartureSearchBackgroundColor"]
            };
            _saveButton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _saveButton.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Label buttonLabel = new Label
            {
                Text = I18n.Get("Apply"),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["ToolbarElementColor"],
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(5, 2, 5, 2)
            };
            _saveButton.Children.Add(buttonLabel, 0, 0);

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // Raised with EventArgs.Empty and the header as sender. The null-conditional call does
            // nothing when nobody has subscribed.
            tapGestureRecognizer.Tapped += (s, e) => {
                OnSaveClick?.Invoke(this, EventArgs.Empty);
            };
            _saveButton.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Shows Apply only when both backing fields are non-null; for example, an origin set with
        /// a null destination hides it. Until this runs, the button keeps its default visible
        /// state.
        /// </summary>
        public void UpdateState()
        {
            if (_origin != null && _destination != null)
            {
                _saveButton.IsVisible = true;
            }
            else
            {
                _saveButton.IsVisible = false;
            }
        }

        /// <summary>
        /// Like the handler below, this replaces the input view as sender with this header, passes
        /// the original EventArgs through, and does nothing when no subscriber is attached.
        /// </summary>
        protected void OriginInput_OnCurrentPositionClick(object sender, EventArgs e)
        {
            if (OnCurrentPositionClick != null)
            {
                OnCurrentPositionClick(this, e);
            }
        }

        protected void OriginInput_OnClick(object sender, EventArgs e)
        {
            if (OnOriginInputClick != null)
            {
                OnOriginInputClick(this, e);
            }
        }

        protected void DestinationInput_OnClick(object sender, EventArgs e)
        {
            if (OnDestinationInputClick != null)
            {
                OnDestinationInputClick(this, e);
            }
        }
    }
}
