/*
 * Groups map filters and builds a Xamarin.Forms view for them. GetView stacks an optional header
 * with a title and reset icon, then each filter's own view with thin separator lines, and
 * subscribes to every filter's state changes. The group re-raises those changes as its own
 * MapFilterStateChanged event, carrying the string part of the filter's payload. Tapping reset
 * asks for confirmation in an alert and then returns every filter to its default.
 */
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Common.Maps.Filter {
    /// <summary>
    /// Keep track of <see cref="IMapFilter"/>
    /// and provide the view for them in a <see cref="StackLayout"/>.
    /// </summary>
    public class MapFilterGroup {
        /// <summary>
        /// The Title for the <see cref="IMapFilter"/>-Group.
        /// </summary>
        public string Title { get; set; } = "";

        /// <summary>
        /// A <see cref="List{IMapFilter}"/> of all <see cref="IMapFilter"/>.
        /// </summary>
        public List<IMapFilter> MapFilters { get; } = new List<IMapFilter>();

        /// <summary>
        /// Raised with the first item of a filter's (string, bool) payload, or by direct calls to
        /// NotifyMapFilterStateChanged.
        /// </summary>
        public event EventHandler<string> MapFilterStateChanged;

        /// <summary>
        /// Should title header be shown above the group.
        /// </summary>
        public bool ShowTitleHeader { get; }

        /// <summary>
        /// Should a reset button be shown above the group.
        /// </summary>
        public bool ShowResetButton { get; }

        public MapFilterGroup(string titel, List<IMapFilter> mapFilters, bool showResetButton = true,
            bool showTitleHeader = true) {
            Title = titel;
            ShowResetButton = showResetButton;
            ShowTitleHeader = showTitleHeader;
            // A null list keeps the empty list from the initializer, so MapFilters is never null
            // after construction. A non-null list is used as the same instance, not copied.
            if (mapFilters != null) {
                MapFilters = mapFilters;
            }
        }

        /// <summary>
        /// Provide a <see cref="StackLayout"/> with all <see cref="IMapFilter"/> for display.
        /// </summary>
        public View GetView() {
            var stackLayout = new StackLayout();
            stackLayout.Children.Clear();

            // add the headder grid
            var headder = new Grid();
            // Without a title header, an empty Grid is still added as the first child of the
            // stack.
            if (ShowTitleHeader) {
                headder.ColumnDefinitions.Add(new ColumnDefinition {
                    Width = GridLength.Star,
                });
                headder.ColumnDefinitions.Add(new ColumnDefinition {
                    Width = GridLength.Auto,
                });
                headder.RowDefinitions.Add(new RowDefinition {
                    Height = GridLength.Star,
                });

                // The header needs Application.Current with these resource keys defined.
                headder.BackgroundColor = (Color)Application.Current.Resources["SettingsHeaderBackgroundColor"];
                headder.HeightRequest = 60;
                var label = new Label() {
                    Text = I18n.I18n.Get(Title).ToUpper(),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    TextColor = (Color)Application.Current.Resources["SettingsHeaderTitleColor"],
                    Margin = EvletroThickness.Thickness(25, 10),
                };

                headder.Children.Add(label);
                // The reset icon exists only inside the title header, so showResetButton has no
                // effect when the header is hidden.
                if (ShowResetButton) {
                    var resetImage = new Image {
                        HeightRequest = 25,
                        WidthRequest = 25,
                        Margin = EvletroThickness.Thickness(0, 0, 30, 0),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.End,
                        Source = ImageHelper.GetImageSource("settings_reset_group"),
                    };
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += OnResetClicked;
                    resetImage.GestureRecognizers.Add(tapGestureRecognizer);
                    // Placed in column 1, which is Auto width, row 0, so it sits to the right of
                    // the star-width title column.
                    headder.Children.Add(resetImage, 1, 0);
                }
            }

            stackLayout.Children.Add(headder);

            foreach (var mapFilter in MapFilters) {
                var mapfilterView = mapFilter.GetView();
                mapfilterView.Margin = EvletroThickness.Thickness(25, 5);
                stackLayout.Children.Add(mapfilterView);

                // Removing before adding keeps a single subscription when GetView is called
                // repeatedly, so one change is not forwarded twice.
                mapFilter.MapFilterStateChanged -= OnMapFilterStateChanged; // stop listen to remove doubled events.
                mapFilter.MapFilterStateChanged += OnMapFilterStateChanged;

                // Adds a separator line after each filter except the last.
                if (MapFilters.IndexOf(mapFilter) < MapFilters.Count - 1) {
                    stackLayout.Children.Add(CreateBoxView());
                }
            }

            return stackLayout;
        }

        public void ResetListener() {
            // Drops every subscriber of the group's own event; the filters' subscriptions to this
            // group stay in place.
            MapFilterStateChanged = null;
        }

        private void OnResetClicked(object sender, EventArgs e) {
            var subtitleTemplate = I18n.I18n.Get("Settings_Reset_SubtitleTemplate");
            var groupTitle = I18n.I18n.Get(Title).ToUpper();
            // The template's -name- placeholder is replaced by the translated group title in upper
            // case.
            var subtitle = subtitleTemplate.Replace("-name-", groupTitle);

            // The alert runs on the main thread, and the filters are reset only if the user
            // confirms.
            MainThreadHelper.InvokeOnMainThread(async () => {
                var accept = await Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Settings_Reset_Title"), subtitle,
                    I18n.I18n.Get("Confirm"), I18n.I18n.Get("Cancel"));

                if (accept) {
                    SetGrouptoDefault();
                }
            });
        }

        /// <summary>
        /// Set all <see cref="IMapFilter"/> in this group back to the default value.
        /// </summary>
        public void SetGrouptoDefault() {
            foreach (var item in MapFilters) {
                item.SetToDefault();
            }
        }

        private BoxView CreateBoxView() {
            return new BoxView {
                HeightRequest = 1,
                Color = Color.Gray,
                Opacity = 0.20,
                Margin = EvletroThickness.Thickness(15, 0),
            };
        }

        /// <summary>
        /// Only the string part of the payload is forwarded; the bool is dropped.
        /// </summary>
        private void OnMapFilterStateChanged(object sender, (string, bool) e) {
            NotifyMapFilterStateChanged(e.Item1);
        }

        public void NotifyMapFilterStateChanged(string e) {
            MapFilterStateChanged?.Invoke(this, e);
        }
    }
}
