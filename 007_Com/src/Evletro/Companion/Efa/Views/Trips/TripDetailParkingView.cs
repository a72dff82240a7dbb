/*
 * Builds a two-column grid of parking availability rows whose text and visibility come from
 * bindings on the inherited BindingContext. The constructor calls Init, which first adds column
 * and row definitions and then fills them. Both steps are gated by ShowRealtimeInfo and
 * ShowPricingInfo. Because both steps run inside the constructor, the layout follows the flags'
 * initial value of true, and setting a flag later does not rebuild anything. Real-time data uses
 * the first six rows. Pricing reserves four more rows, which InitPricing leaves empty here.
 * CreateInstance builds whichever type TEMPLATE_TYPE names.
 */
using System;

using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Util;
using Com.Evletro.Companion.Views;

using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.Trips
{
    public class TripDetailParkingView : Grid
    {
        /// <summary>
        /// Public and writable, so it can be pointed at a subclass for CreateInstance to build. The
        /// assigned type must derive from this class, or the cast in CreateInstance throws. It also
        /// needs a public parameterless constructor for Activator.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripDetailParkingView);

        private int _rowCounter;

        public static TripDetailParkingView CreateInstance()
        {
            return (TripDetailParkingView)Activator.CreateInstance(TEMPLATE_TYPE);
        }
        public bool ShowRealtimeInfo { get; set; } = true;

        public bool ShowPricingInfo { get; set; } = true;

        public TripDetailParkingView()
        {
            Init();
        }

        protected virtual void Init()
        {
            InitLayout();
            InitContent();
        }

        /// <summary>
        /// The row count must match what InitContent fills. Real-time info takes six Auto rows: the
        /// no-data notice plus five categories. Pricing adds four more, so with both flags true the
        /// grid has ten rows.
        /// </summary>
        protected virtual void InitLayout()
        {
            // Zero spacing keeps gaps from showing between the Auto rows when their labels are
            // hidden.
            RowSpacing = 0;
            ColumnSpacing = 0;

            //Columns
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Column 0 sizes to the widest category name, and column 1 takes the remaining width
            // for values.
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            //Rows
            if (ShowRealtimeInfo)
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            if (ShowPricingInfo)
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
        }

        protected virtual void InitContent()
        {
            // Clearing first means a repeated call rebuilds the children instead of stacking
            // duplicates. The row definitions from InitLayout are left as they are.
            Children.Clear();

            if (ShowRealtimeInfo)
            {
                InitRealtimeData();
            }
            if (ShowPricingInfo)
            {
                InitPricing();
            }
        }

        protected virtual void InitRealtimeData()
        {
            Label noRealtimeLabel = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Text = I18n.Get("ParkObjDescLabel_NoRealTimeInfoAvailable"), Margin = new Thickness(5) };
            noRealtimeLabel.SetBinding(IsVisibleProperty, "NoRealtimeLabelVisibility");
            // Spans both columns (left 0, right 2) in row 0, so the notice uses the full width.
            // Its visibility has its own binding, separate from the category rows below.
            Children.Add(noRealtimeLabel, 0, 2, 0, 1);

            Label bicycleBoxLabel = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Text = I18n.Get("ParkObjDescLabel_BICYCLE_BOX"), Margin = new Thickness(5) };
            // Each category's name and value bind IsVisible to the same property, so a row appears
            // or disappears as a pair. The binding paths are plain strings and must match the
            // binding context's property names.
            bicycleBoxLabel.SetBinding(IsVisibleProperty, "BicycleBoxVisibility");

            Label bicycleBoxValue = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Margin = new Thickness(5) };
            bicycleBoxValue.SetBinding(Label.TextProperty, "BicycleBoxValue");
            bicycleBoxValue.SetBinding(IsVisibleProperty, "BicycleBoxVisibility");

            // Categories fill rows 1 to 5 in order, with the name in column 0 and the bound value
            // in column 1. Adding a category needs another Auto row in InitLayout.
            Children.Add(bicycleBoxLabel, 0, 1);
            Children.Add(bicycleBoxValue, 1, 1);


            Label carLabel = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Text = I18n.Get("ParkObjDescLabel_CAR"), Margin = new Thickness(5) };
            carLabel.SetBinding(IsVisibleProperty, "CarVisibility");

            Label carValue = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Margin = new Thickness(5) };
            carValue.SetBinding(Label.TextProperty, "CarValue");
            carValue.SetBinding(IsVisibleProperty, "CarVisibility");

            Children.Add(carLabel, 0, 2);
            Children.Add(carValue, 1, 2);


            Label carHandicappedLabel = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Text = I18n.Get("ParkObjDescLabel_CAR_HANDICAPPED"), Margin = new Thickness(5) };
            carHandicappedLabel.SetBinding(IsVisibleProperty, "CarHandicappedVisibility");

            Label carHandicappedValue = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Margin = new Thickness(5) };
            carHandicappedValue.SetBinding(Label.TextProperty, "CarHandicappedValue");
            carHandicappedValue.SetBinding(IsVisibleProperty, "CarHandicappedVisibility");

            Children.Add(carHandicappedLabel, 0, 3);
            Children.Add(carHandicappedValue, 1, 3);


            Label carFamilyLabel = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Text = I18n.Get("ParkObjDescLabel_CAR_FAMILY"), Margin = new Thickness(5) };
            carFamilyLabel.SetBinding(IsVisibleProperty, "CarFamilyVisibility");

            Label carFamilyValue = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Margin = new Thickness(5) };
            carFamilyValue.SetBinding(Label.TextProperty, "CarFamilyValue");
            carFamilyValue.SetBinding(IsVisibleProperty, "CarFamilyVisibility");

            Children.Add(carFamilyLabel, 0, 4);
            Children.Add(carFamilyValue, 1, 4);


            Label carFemaleLabel = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Text = I18n.Get("ParkObjDescLabel_CAR_FEMALE"), Margin = new Thickness(5) };
            carFemaleLabel.SetBinding(IsVisibleProperty, "CarFemaleVisibility");

            Label carFemaleValue = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Margin = new Thickness(5) };
            carFemaleValue.SetBinding(Label.TextProperty, "CarFemaleValue");
            carFemaleValue.SetBinding(IsVisibleProperty, "CarFemaleVisibility");

            Children.Add(carFemaleLabel, 0, 5);
            Children.Add(carFemaleValue, 1, 5);

        }

        /// <summary>
        /// Empty, so the four pricing rows added by InitLayout stay blank unless a subclass
        /// overrides this to fill them.
        /// </summary>
        protected virtual void InitPricing()
        {

        }
    }
}
