/*
 * Builds the bound layout for one point entry: an icon spanning two rows on the left, the point
 * name at top right, and a place-name row below that may also hold a direction-and-distance group.
 * Every shown value comes from binding paths on the BindingContext, and a tap runs the context's
 * ViewClickCommand. The constructor builds the layout first, then sets the accessibility values
 * and adds the tap gesture. InitLayout and GetPointName are virtual, and CreateInstance goes
 * through TEMPLATE_TYPE, so a subclass can take their place. Whether the distance group exists is
 * decided once per instance from AppConfig while it is built.
 */
using System;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.I18n;

namespace Com.Evletro.Companion.Efa.Views.Point
{
    public class OdvView : Grid
    {

        /// <summary>
        /// Any type put here must derive from OdvView and have a public parameterless constructor,
        /// or CreateInstance fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(OdvView);

        /// <summary>
        /// Set by GetIconView during InitLayout, so it stays null if an override of InitLayout
        /// never calls GetIconView.
        /// </summary>
        public Image _icon;

        public static OdvView CreateInstance()
        {
            return (OdvView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public OdvView()
        {
            InitLayout();
            this.SetAutomationProperties("OdvView");
            SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            // The accessible name comes from the context's AccessibilityName property rather than
            // a fixed string, so it follows each bound item.
            this.SetAccessibilityNameBinding("AccessibilityName");
            AddTappedEvent();
        }

        private void AddTappedEvent()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The command comes from a binding, so a context without a ViewClickCommand property
            // leaves the gesture with no command and a tap runs nothing.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ViewClickCommand");
            GestureRecognizers.Add(tapGestureRecognizer);
        }


        protected virtual void InitLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = new Thickness(12);
            Style = Application.Current.Resources["Xamarin.Forms.Grid"] as Style;

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // The last four arguments are left, right, top and bottom, with right and bottom
            // exclusive, so 0, 1, 0, 2 puts the icon in column 0 across rows 0 and 1.
            Children.Add(GetIconView(), 0, 1, 0, 2);
            Children.Add(GetPointName(), 1, 0);
            Children.Add(GetPlaceNameView(), 1, 1);
        }

        private View GetIconView()
        {
            _icon = new Image
            {
                HeightRequest = 24,
                WidthRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0),
            };
            _icon.SetAutomationProperties("OdvView.Image.PointImage");
            _icon.SetBinding(Image.SourceProperty, "IconSource");
            return _icon;
        }

        private View GetPlaceNameView()
        {
            // A nested grid, so the star column holds the place name and the auto column keeps the
            // direction group at its own width on the right of that row.
            var placeGrid = new Grid();

            // row definitions
            placeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // column definitions
            placeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            placeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var placeName = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = EvletroThickness.Thickness(0, 0, 4, 0),
                Style = Application.Current.Resources["LabelSmallStyle"] as Style
            };
            placeName.SetAutomationProperties("OdvView.Label.PlaceName");
            placeName.SetBinding(Label.TextProperty, "PlaceNameText");
            // When OdvPlaceNameVisible is false only the name label hides; the direction group
            // stays in the auto column.
            placeName.SetBinding(IsVisibleProperty, "OdvPlaceNameVisible");

            placeGrid.Children.Add(placeName, 0, 0);

            // Read only while the layout is built, so changing this setting later does not add or
            // remove the group on views already made.
            if (AppConfig.Instance.BottomView_ShowDistanceToTarget)
            {
                placeGrid.Children.Add(GetDirectionView(), 1, 0);
            }

            return placeGrid;
        }

        private View GetDirectionView()
        {
            // Lays out "(", the direction icon, the distance text and ")" in one horizontal line.
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
            };
            // One visibility binding hides the whole group, parentheses included, so no empty
            // brackets show.
            stackLayout.SetBinding(IsVisibleProperty, "DirectionLayoutVisible");

            stackLayout.Children.Add(new Label
            {
                Text = "(",
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
            });

            var directionIcon = new Image
            {
                HeightRequest = 10,
                WidthRequest = 10,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(2, 2, 5, 0)
            };
            directionIcon.SetBinding(Image.SourceProperty, "DirectionIconSource");
            stackLayout.Children.Add(directionIcon);

            var distance = new Label
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            distance.SetBinding(Label.TextProperty, "Distance");
            stackLayout.Children.Add(distance);

            stackLayout.Children.Add(new Label
            {
                Text = ")",
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
            });

            return stackLayout;
        }

        /// <summary>
        /// An override must return a Label; InitLayout places it in column 1, row 0, and binds
        /// nothing else to it.
        /// </summary>
        protected virtual Label GetPointName()
        {
            var pointName = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(0, 0, 4, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.WordWrap
            };
            pointName.SetAutomationProperties("OdvView.Label.PointName");
            pointName.SetBinding(Label.TextProperty, "NameText");
            return pointName;
        }


    }
}
