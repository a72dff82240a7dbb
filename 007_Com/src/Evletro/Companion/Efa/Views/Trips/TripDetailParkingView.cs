using System;

using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Util;
using Com.Evletro.Companion.Views;

using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.Trips
{
    /// <summary>
    /// Grid of parking details for one trip. The values and visibilities come from bindings on the
    /// BindingContext, so the view itself holds no data.
    /// </summary>
    public class TripDetailParkingView : Grid
    {
        /// <summary>
        /// CreateInstance builds whatever type is stored here, so setting it to a subclass swaps
        /// the view used everywhere. The type needs a public parameterless constructor and must
        /// derive from TripDetailParkingView, or the cast fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripDetailParkingView);

        private int _rowCounter;

        public static TripDetailParkingView CreateInstance()
        {
            return (TripDetailParkingView)Activator.CreateInstance(TEMPLATE_TYPE);
        }
        /// <summary>
        /// Init runs from the constructor, before any property initializer of a caller can run, so
        /// changing these flags after construction does not rebuild rows or content. Only a
        /// subclass that overrides Init or calls it again sees other values.
        /// </summary>
        public bool ShowRealtimeInfo { get; set; } = true;

        public bool ShowPricingInfo { get; set; } = true;

        public TripDetailParkingView()
        {
            Init();
        }

        /// <summary>
        /// Layout must come before content, because InitRealtimeData places children into rows 0 to
        /// 5 that InitLayout defines.
        /// </summary>
        protected virtual void Init()
        {
            InitLayout();
            InitContent();
        }

        protected virtual void InitLayout()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;

            //Columns
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            //Rows
            if (ShowRealtimeInfo)
            {
                // Six rows for real-time info: row 0 for the no-data note, rows 1 to 5 for bicycle
                // box, car, disabled, family and women's spaces.
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            // The four pricing rows follow the real-time rows. They are declared even though
            // InitPricing adds nothing yet, and being Auto they take no height while empty.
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
            // Clearing first lets InitContent be called again without stacking duplicate labels.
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
            // The no-data note spans both columns of row 0 (columns 0 to 2, rows 0 to 1). Its
            // visibility is bound independently of the value rows, so the view model decides
            // whether it shows alongside them.
            Label dLabel2 = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Text = I18n.Get("ParkObjDescLabel_NoRealTimeInfoAvailable"), Margin = new Thickness(5) };
            dLabel2.SetBinding(IsVisibleProperty, "NoRealtimeLabelVisibility");
            Children.Add(dLabel2, 0, 2, 0, 1);

            // Each category has a caption in column 0 and a bound value in column 1. Both bind to
            // the same visibility property, so a caption never shows without its value.
            Label dLabel1 = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Text = I18n.Get("ParkObjDescLabel_BICYCLE_BOX"), Margin = new Thickness(5) };
            dLabel1.SetBinding(IsVisibleProperty, "BicycleBoxVisibility");

            Label dValue1 = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Margin = new Thickness(5) };
            dValue1.SetBinding(Label.TextProperty, "BicycleBoxValue");
            dValue1.SetBinding(IsVisibleProperty, "BicycleBoxVisibility");

            Children.Add(dLabel1, 0, 1);
            Children.Add(dValue1, 1, 1);


            Label dLabel3 = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Text = I18n.Get("ParkObjDescLabel_CAR"), Margin = new Thickness(5) };
            dLabel3.SetBinding(IsVisibleProperty, "CarVisibility");

            Label dValue3 = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Margin = new Thickness(5) };
            dValue3.SetBinding(Label.TextProperty, "CarValue");
            dValue3.SetBinding(IsVisibleProperty, "CarVisibility");

            Children.Add(dLabel3, 0, 2);
            Children.Add(dValue3, 1, 2);


            Label dLabel4 = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Text = I18n.Get("ParkObjDescLabel_CAR_HANDICAPPED"), Margin = new Thickness(5) };
            dLabel4.SetBinding(IsVisibleProperty, "CarHandicappedVisibility");

            Label dValue4 = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Margin = new Thickness(5) };
            dValue4.SetBinding(Label.TextProperty, "CarHandicappedValue");
            dValue4.SetBinding(IsVisibleProperty, "CarHandicappedVisibility");

            Children.Add(dLabel4, 0, 3);
            Children.Add(dValue4, 1, 3);


            Label dLabel5 = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Text = I18n.Get("ParkObjDescLabel_CAR_FAMILY"), Margin = new Thickness(5) };
            dLabel5.SetBinding(IsVisibleProperty, "CarFamilyVisibility");

            Label dValue5 = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Margin = new Thickness(5) };
            dValue5.SetBinding(Label.TextProperty, "CarFamilyValue");
            dValue5.SetBinding(IsVisibleProperty, "CarFamilyVisibility");

            Children.Add(dLabel5, 0, 4);
            Children.Add(dValue5, 1, 4);


            Label dLabel6 = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Text = I18n.Get("ParkObjDescLabel_CAR_FEMALE"), Margin = new Thickness(5) };
            dLabel6.SetBinding(IsVisibleProperty, "CarFemaleVisibility");

            Label dValue6 = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, Margin = new Thickness(5) };
            dValue6.SetBinding(Label.TextProperty, "CarFemaleValue");
            dValue6.SetBinding(IsVisibleProperty, "CarFemaleVisibility");

            Children.Add(dLabel6, 0, 5);
            Children.Add(dValue6, 1, 5);

        }

        /// <summary>
        /// Left empty here as an override point. The pricing rows are reserved by InitLayout.
        /// </summary>
        protected virtual void InitPricing()
        {

        }
    }
}
