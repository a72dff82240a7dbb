/*
 * Builds a speech-bubble dialog above an avatar icon: a text header, optional settings and close
 * buttons, and a row or column of tappable actions. The constructor checks the parameters and then
 * InitContent puts the dialog and the bubble in the same grid cell, with the avatar below. Each
 * time the dialog's wrapper grid changes size, the bubble outline is redrawn to that size, so the
 * drawing follows the laid-out text. Every tap handler calls TriggerCloseDialog before raising
 * SettingsClicked or running the chosen action's callback.
 */
using System;
using Com.Evletro.Common.Efa.Views.Geometry;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Navigation.Policies;
using Com.Evletro.Common.Navigation.Util;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Common.Navigation.Views
{
    public class NavigationAvatarView : DialogView
    {
        /// <summary>
        /// Chooses how GetActionView lays out the actions: Horizontal puts them side by side in one
        /// row, Vertical stacks them in one column.
        /// </summary>
        public enum ActionViewOrientation
        {
            Horizontal,
            Vertical
        }

        public ActionViewOrientation ActionOrientation { get; set; }
        /// <summary>
        /// Holder for the bubble outline. AddBubbleViewToLayout replaces its content on every size
        /// change of the dialog.
        /// </summary>
        private ContentView _bubble;
        /// <summary>
        /// Avatar edge length in layout units. It also sets the bubble's triangle height and the
        /// triangle's offset from the bubble's right edge.
        /// </summary>
        private double _avatarImageSize;
        private double _bubbleTriangleHeigth;
        private NavigationAvatarViewParameters _parameters;
        /// <summary>
        /// Raised after the settings button has closed the dialog.
        /// </summary>
        public event EventHandler SettingsClicked;

        public NavigationAvatarView(NavigationAvatarViewParameters parameters)
        {
            _bubble = new ContentView {HorizontalOptions = LayoutOptions.End};
            _avatarImageSize = 40;
            _bubbleTriangleHeigth = _avatarImageSize;

            // If the text is null or empty, or there are no actions, the constructor returns
            // before any content is built. The view then stays empty and _parameters keeps its
            // default value.
            if (string.IsNullOrEmpty(parameters.Text) || parameters.Actions == null ||
                parameters.Actions.Count == 0)
            {
                return;
            }

            _parameters = parameters;
            ActionOrientation = parameters.ActionOrientation;
            BackgroundColor = Color.Transparent;
            InitContent();
        }

        /// <summary>
        /// Two Auto rows in one Auto column. The bubble and the dialog share cell (0,0), and the
        /// avatar sits in row 1 under them.
        /// </summary>
        private void InitContent()
        {
            var main = new Grid
            {
                Margin = EvletroThickness.Thickness(4, 4, 4, 4),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            main.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            main.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            main.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            // The bubble is added before the dialog, so it draws behind the dialog text.
            main.Children.Add(_bubble, 0, 0);
            main.Children.Add(GetDialog(), 0, 0);
            main.Children.Add(GetAvatarView(), 0, 1);

            Content = main;
        }

        /// <summary>
        /// When ShowAvatarIcon is false the image gets opacity 0 rather than being removed, so it
        /// still takes up its 40-unit space and the bubble does not move.
        /// </summary>
        private View GetAvatarView()
        {
            var image = new Image
            {
                WidthRequest = _avatarImageSize,
                HeightRequest = _avatarImageSize,
                Source = ImageHelper.GetImageSource("navigation_avatar_clickable", true),
                HorizontalOptions = LayoutOptions.End,
                Margin = EvletroThickness.Thickness(0, 0, 6, 16),
                Opacity = _parameters.ShowAvatarIcon ? 1 : 0
            };
            image.SetAutomationProperties("NavigationAvatarView.Image.Avatar");
            return image;
        }

        /// <summary>
        /// The bottom margin equals the triangle height (40), which leaves room under the text for
        /// the bubble's pointer, above the avatar.
        /// </summary>
        private View GetDialog()
        {
            var wrapperGrid = new Grid
            {
                Margin = EvletroThickness.Thickness(0, 0, 0, _bubbleTriangleHeigth),
                Padding = new Thickness(15, 15, 15, 15),
                HorizontalOptions = LayoutOptions.Start
            };
            wrapperGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto}); // Header
            wrapperGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto}); // Actions
            wrapperGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            wrapperGrid.Children.Add(GetHeaderView(), 0, 0);
            wrapperGrid.Children.Add(GetActionView(), 0, 1);

            // The bubble can only be sized once the grid has real dimensions, so it is rebuilt on
            // each SizeChanged from the grid's current height and width.
            wrapperGrid.SizeChanged += delegate { AddBubbleViewToLayout(wrapperGrid.Height, wrapperGrid.Width); };

            return wrapperGrid;
        }

        /// <summary>
        /// The label takes the star column and so gets any spare width. The settings and close
        /// icons go in the two Auto columns only for a dialog the user opened by hand.
        /// </summary>
        private View GetHeaderView()
        {
            var header = new Grid();
            header.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
            header.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            header.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            header.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

            var label = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color) Application.Current.Resources["PrimaryTextColor"],
                HorizontalOptions = LayoutOptions.Start,
                Text = _parameters.Text,
            };

            header.Children.Add(label, 0, 0);

            if (_parameters.IsManualOpenedByUser)
            {
                header.Children.Add(GetSettingsView(), 1, 0);
                header.Children.Add(GetCloseDialogView(), 2, 0);
            }

            return header;
        }

        private View GetSettingsView()
        {
            var settingsImage = new Image
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Source = ImageHelper.GetImageSource("toolbar_settings", true),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            settingsImage.SetAutomationProperties("NavigationAvatarView.Image.Settings");

            var tapRecognizer = new TapGestureRecognizer();
            // The dialog is closed first, then SettingsClicked is raised with this view as sender.
            tapRecognizer.Tapped += delegate
            {
                TriggerCloseDialog();
                SettingsClicked?.Invoke(this, EventArgs.Empty);
            };

            return new ContentView
            {
                GestureRecognizers = {tapRecognizer},
                Padding = new Thickness(16, 4, 4, 4),
                Content = settingsImage
            };
        }

        /// <summary>
        /// Close button: its tap only calls TriggerCloseDialog and raises no event of its own.
        /// </summary>
        private View GetCloseDialogView()
        {
            var closeImage = new Image
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Source = ImageHelper.GetImageSource("toolbar_close", true),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            closeImage.SetAutomationProperties("NavigationAvatarView.Image.Close");

            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += delegate { TriggerCloseDialog(); };

            return new ContentView
            {
                GestureRecognizers = {tapRecognizer},
                Padding = new Thickness(16, 4, 4, 4),
                Content = closeImage
            };
        }

        /// <summary>
        /// The grid's rows or columns are sized to the number of actions. An orientation other than
        /// the two handled leaves the grid empty.
        /// </summary>
        private View GetActionView()
        {
            var actionGrid = new Grid {HorizontalOptions = LayoutOptions.Start};

            var actionOrientation = ActionOrientation;
            if (actionOrientation.Equals(ActionViewOrientation.Horizontal))
            {
                actionGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                // Horizontal: one Auto column per action, all in row 0. With three actions they
                // fill columns 0, 1 and 2 in list order.
                for (var i = 0; i < _parameters.Actions.Count; i++)
                {
                    actionGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
                }

                var column = 0;
                foreach (var action in _parameters.Actions)
                {
                    var singleActionView = GetSingleActionView(action);
                    actionGrid.Children.Add(singleActionView, column, 0);
                    column++;
                }
            }
            else if (actionOrientation.Equals(ActionViewOrientation.Vertical))
            {
                for (var i = 0; i < _parameters.Actions.Count; i++)
                {
                    actionGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                }

                // Placement starts at row 1. With two actions, two rows are defined and the
                // actions go into rows 1 and 2.
                var row = 1;
                foreach (var action in _parameters.Actions)
                {
                    var singleActionView = GetSingleActionView(action);
                    singleActionView.HorizontalOptions = LayoutOptions.Start;
                    actionGrid.Children.Add(singleActionView, 0, row);
                    row++;
                }
            }

            return actionGrid;
        }

        /// <summary>
        /// Each action is a bold, word-wrapped label inside a padded ContentView. The ContentView
        /// carries the tap, so the padding is part of the touch area.
        /// </summary>
        private View GetSingleActionView(NavigationAvatarAction action)
        {
            var label = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = action.Label,
                TextColor = (Color) Application.Current.Resources["PrimaryTextColor"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = EvletroThickness.Thickness(0, 0, 32, 0)
            };

            var tapRecognizer = new TapGestureRecognizer();
            // On tap the selection is logged and the dialog closed before the action's callback
            // runs.
            tapRecognizer.Tapped += delegate
            {
                EvletroLogger.d("Navigation: Avatar dialog user selection: " + action.Label);
                TriggerCloseDialog();
                action.Action();
            };

            return new ContentView
            {
                GestureRecognizers = {tapRecognizer},
                Padding = new Thickness(8, 8, 8, 8),
                HorizontalOptions = LayoutOptions.Start,
                Content = label
            };
        }

        /// <summary>
        /// Makes a new geometry at the dialog's exact size and adds one bubble to it, drawn in the
        /// app's PrimaryColor and PrimaryTextColor resources.
        /// </summary>
        private void AddBubbleViewToLayout(double height, double width)
        {
            var evletroGeometry = new EvletroGeometry {HorizontalOptions = LayoutOptions.Start};
            evletroGeometry.HeightRequest = height;
            evletroGeometry.WidthRequest = width;
            // The pointer position is width minus the avatar size. For a 200-wide dialog it is
            // 160, which lines it up over the avatar at the right edge.
            evletroGeometry.AddGeometry(new EvletroBubble(evletroGeometry, 0, 0, width, height,
                4, 2,
                width - _avatarImageSize,
                (Color) Application.Current.Resources["PrimaryColor"],
                (Color) Application.Current.Resources["PrimaryTextColor"]));
            _bubble.Content = evletroGeometry;
        }
    }
}
