/*
 * Builds, in code, one Xamarin.Forms grid row for an item in a personal-area list: a title, then
 * either a hint or the item's icon with its name and place, and two tap targets on the right.
 * Every child is bound by property path to the inherited BindingContext, which the nameof
 * references expect to be a PersonalAreaManagementOdvViewModel (aliased here), so the view keeps
 * no state of its own. The constructor zeroes the spacing and calls Init, which defines the grid,
 * calls the builder helpers, places what they return, and binds a tap on the whole row to
 * ViewClickCommand.
 */
using System;
using PersonalAreaOdvViewModel = Com.Evletro.Companion.ViewModels.PersonalAreaManagement.PersonalAreaManagementOdvViewModel;
using Xamarin.Forms;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Extensions;

namespace Evletro.Companion.Efa.Views.PersonalArea
{
    public class PersonalAreaOdvView : Grid
    {
        /// <summary>
        /// Public and mutable, so assigning a derived type here makes CreateInstance build that
        /// type instead; the type needs a public parameterless constructor.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(PersonalAreaOdvView);

        public static PersonalAreaOdvView CreateInstance()
        {
            // Activator builds whatever TEMPLATE_TYPE holds, and this cast throws
            // InvalidCastException if that type does not derive from PersonalAreaOdvView.
            return (PersonalAreaOdvView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public PersonalAreaOdvView()
        {
            ColumnSpacing = 0;
            RowSpacing = 0;
            // With zero spacing, the gaps between cells come only from the children's own margins
            // and paddings.
            Init();
        }

        /// <summary>
        /// Initializes the view.
        /// </summary>
        private void Init()
        {
            // Column 0 is star-sized and takes whatever width the two auto columns leave; those
            // auto columns shrink to the 40-wide buttons. Row 0 fits the title, and row 1 takes
            // the remaining height.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });

            var titleView = GetTitleView();
            var noOdvView = GetNoOdvSelectedHintView();
            var odvView = GetOdvWrapperView();
            // resetView holds the move-down button and editView holds the move-up button, so
            // move-down sits in column 1 and move-up in column 2.
            var resetView = GetMoveDownView();
            var editView = GetMoveUpView();
            Children.Add(titleView, 0, 0);
            // The hint and the item wrapper share cell (0,1) and overlay each other; which one
            // shows depends only on the view model's ShowSelectOdvHint and ShowOdv flags.
            Children.Add(noOdvView, 0, 1);
            Children.Add(odvView, 0, 1);
            // Right and bottom are exclusive here: (1, 2, 0, 2) means column 1 only, spanning rows
            // 0 and 1, so each button is centred across title and content.
            Children.Add(resetView, 1, 2, 0, 2);
            Children.Add(editView, 2, 3, 0, 2);

            // tap gesture on the whole view
            var viewTap = new TapGestureRecognizer();
            viewTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(PersonalAreaOdvViewModel.ViewClickCommand));
            GestureRecognizers.Add(viewTap);
        }

        /// <summary>
        /// Gets the title view.
        /// </summary>
        /// <returns>Title label.</returns>
        private Label GetTitleView()
        {
            // TailTruncation keeps the title on one line with an ellipsis. Each style lookup
            // throws if its key is missing, and the `as` cast yields null if the resource is not a
            // Style.
            var label = new Label
            {
                Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Xamarin.Forms.Style,
                Margin = EvletroThickness.Thickness(10, 5, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            label.SetAutomationProperties("PersonalAreaOdvView.Label.Label");
            label.SetBinding(Label.TextProperty, nameof(PersonalAreaOdvViewModel.Label));
            return label;
        }

        /// <summary>
        /// Wraps the hint label in a single-cell grid so visibility and accessibility are
        /// controlled on the wrapper, and hiding it hides the label too.
        /// </summary>
        private Grid GetNoOdvSelectedHintView()
        {
            var noOdvView = new Grid();
            noOdvView.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            noOdvView.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            var noOdvHintView = new Label
            {
                Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
                Margin = EvletroThickness.Thickness(10, 5, 0, 10),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            noOdvHintView.SetAutomationProperties("PersonalAreaOdvView.Label.NoOdvSelectedHint");

            noOdvView.SetBinding(IsVisibleProperty, nameof(PersonalAreaOdvViewModel.ShowSelectOdvHint));
            // A string path rather than nameof, so it resolves only at runtime against the
            // BindingContext.
            noOdvHintView.SetBinding(Label.TextProperty, "SelectOdvHint");

            // The wrapper becomes a single accessibility element, named through the binding path
            // AccessibilityNameNoOdvselected.
            noOdvView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            noOdvView.SetAccessibilityNameBinding("AccessibilityNameNoOdvselected");

            noOdvView.Children.Add(noOdvHintView, 0, 0);

            return noOdvView;
        }

        /// <summary>
        /// Gets the odv wrapper.
        /// </summary>
        /// <returns>Wrapper for the odv.</returns>
        private View GetOdvWrapperView()
        {
            // A 2x2 grid with its left margin of 20 indents the item past the title's margin of
            // 10; it is shown only while ShowOdv is true.
            var odvWrapper = new Grid();
            odvWrapper.Margin = EvletroThickness.Thickness(20,0,0,10);
            odvWrapper.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto});
            odvWrapper.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star});
            odvWrapper.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            odvWrapper.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            odvWrapper.SetBinding(IsVisibleProperty, nameof(PersonalAreaOdvViewModel.ShowOdv));

            var iconView = GetOdvIconView();

            var nameView = new Label
            {
                Style = Xamarin.Forms.Application.Current.Resources["LabelLargeStyle"] as Xamarin.Forms.Style,
                Margin = EvletroThickness.Thickness(10, 0)
            };
            nameView.SetAutomationProperties("PersonalAreaOdvView.Image.PointName");
            nameView.SetBinding(Label.TextProperty, "Name");

            var placeNameView = new Label
            {
                Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Xamarin.Forms.Style,
                Margin = EvletroThickness.Thickness(10, 0)
            };
            placeNameView.SetAutomationProperties("PersonalAreaOdvView.Image.PlaceName");
            placeNameView.SetBinding(Label.TextProperty, "PlaceName");
            
            // The icon spans rows 0 and 1 of column 0, while the name and place name stack in
            // column 1.
            odvWrapper.Children.Add(iconView, 0, 1, 0, 2);
            odvWrapper.Children.Add(nameView, 1, 0);
            odvWrapper.Children.Add(placeNameView, 1, 1);

            // Grouping makes a screen reader announce the item once, using the AccessibilityName
            // path, rather than each label separately.
            odvWrapper.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            odvWrapper.SetAccessibilityNameBinding("AccessibilityName");

            return odvWrapper;
        }

        /// <summary>
        /// The fixed 25x25 image sits in an auto-sized grid that is vertically centred, so it lines
        /// up between the name and place-name rows.
        /// </summary>
        private View GetOdvIconView()
        {
            var iconWrapper = new Grid();
            iconWrapper.VerticalOptions = LayoutOptions.CenterAndExpand;

            iconWrapper.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            iconWrapper.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var iconView = new Image
            {
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            iconView.SetAutomationProperties("PersonalAreaOdvView.Image.PointImage");
            iconView.SetBinding(Image.SourceProperty, nameof(PersonalAreaOdvViewModel.OdvIcon));

            iconWrapper.Children.Add(iconView);

            return iconWrapper;
        }

        /// <summary>
        ///     Gets the move up view.
        /// </summary>
        /// <returns>Move up image view.</returns>
        private View GetMoveUpView()
        {
            // With a 40x40 request and padding of 10 left and right and 15 top and bottom, the
            // content area is 20 wide and 10 high. The tap recognizer is on this grid, so the
            // padding counts as part of the touch target.
            var btn = new Grid {
                Padding = new Thickness(10, 15, 10, 15),
                WidthRequest = 40,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            // A localized name is set here from Accessibility_MoveUp, and the name binding further
            // down is also applied. GetMoveDownView has no such call.
            btn.SetAutomationProperties(null, I18n.Get("Accessibility_MoveUp"));
            btn.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto});
            btn.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var img = new Image
            {
                WidthRequest = (double)Xamarin.Forms.Application.Current.Resources["moveUpAndDownImageSize"],
                HeightRequest = (double)Xamarin.Forms.Application.Current.Resources["moveUpAndDownImageSize"],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            img.SetAutomationProperties("PersonalAreaOdvView.Image.MoveUp");
            img.SetBinding(Image.SourceProperty, nameof(PersonalAreaOdvViewModel.MoveUp));

            btn.Children.Add(img);
            var iconTap = new TapGestureRecognizer();
            // The recognizer is on the padded grid rather than the image, so any tap within the
            // 40x40 area runs MoveUpCommand.
            iconTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(PersonalAreaOdvViewModel.MoveUpCommand));
            btn.GestureRecognizers.Add(iconTap);

            btn.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            btn.SetAccessibilityNameBinding("AccessibilityNameMoveUp");

            return btn;
        }

        /// <summary>
        ///     Gets the move down view.
        /// </summary>
        /// <returns>Move down image view.</returns>
        private View GetMoveDownView()
        {
            // Mirrors GetMoveUpView, binding MoveDown and MoveDownCommand and using the
            // AccessibilityNameMoveDown path.
            var btn = new Grid
            {
                Padding = new Thickness(10, 15, 10, 15),
                WidthRequest = 40,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            btn.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            btn.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var img = new Image
            {
                WidthRequest = (double)Xamarin.Forms.Application.Current.Resources["moveUpAndDownImageSize"],
                HeightRequest = (double)Xamarin.Forms.Application.Current.Resources["moveUpAndDownImageSize"],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            img.SetAutomationProperties("PersonalAreaOdvView.Image.MoveDown");
            img.SetBinding(Image.SourceProperty, nameof(PersonalAreaOdvViewModel.MoveDown));

            btn.Children.Add(img);
            var iconTap = new TapGestureRecognizer();
            iconTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(PersonalAreaOdvViewModel.MoveDownCommand));
            btn.GestureRecognizers.Add(iconTap);

            btn.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            btn.SetAccessibilityNameBinding("AccessibilityNameMoveDown");

            return btn;
        }

    }
}
