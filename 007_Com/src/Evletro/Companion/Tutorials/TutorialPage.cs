/*
 * Shows a list of tutorial slides in a full-screen carousel. A page indicator and a "Skip"/"Done"
 * label are laid over the bottom of the slides, and both take their colours from the slide
 * currently shown. Leaving the page, by the back button or by tapping the label, stores the
 * "TutorialPageShown" app setting and raises OnClosed. The carousel binds to the view model's
 * Tutorials and CurrentPosition. The position-changed handler indexes _tutorials directly, so both
 * must come from the same list.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using Com.Evletro.Common.Page;
using Evletro.Companion.Tutorials.ViewModels;
using Com.Evletro.Common.Views;
using Evletro.Companion.Tutorials.Views;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.I18n;

namespace Evletro.Companion.Tutorials
{
    public class TutorialPage : EvletroContentPage
    {
        /// <summary>
        /// Must hold at least one slide, because Init reads element 0. It is indexed by carousel
        /// position, so its order must match the view model's Tutorials.
        /// </summary>
        private List<Tutorial> _tutorials;
        public event EventHandler OnClosed;

        public TutorialPage(List<Tutorial> tutorials)
        {
            _tutorials = tutorials;
            // The binding context is set before Init so that the Tutorials and CurrentPosition
            // bindings made there resolve against this view model.
            BindingContext = new TutorialPageViewModel(tutorials);

            Init();
        }

        protected override bool OnBackButtonPressed()
        {
            // Marks the tutorial as shown and notifies listeners before the default back handling
            // closes the page.
            ProfileManager.Instance.AddAppSetting("TutorialPageShown", "1");
            OnClosed?.Invoke(this, EventArgs.Empty);
            return base.OnBackButtonPressed();
        }

        private void Init()
        {
            Grid layout = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The bottom row is 100 units high and holds the indicator and label, which overlay
            // the carousel.
            layout.RowDefinitions.Add(new RowDefinition { Height = 100 });

            var carouselView = new CarouselView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            carouselView.ItemTemplate = new DataTemplate(typeof(TutorialView));
            carouselView.SetBinding(CarouselView.PositionProperty, new Binding("CurrentPosition", mode: BindingMode.TwoWay));
            carouselView.SetBinding(CarouselView.ItemsSourceProperty, "Tutorials");

            // Column 0 to 1 and rows 0 to 2, so the carousel spans both rows and fills the whole
            // page behind the controls.
            layout.Children.Add(carouselView, 0, 1, 0, 2);

            StackLayout controlLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The starting colours come from the first slide. An empty list throws here.
            Tutorial currentTutorial = _tutorials[0];
            // Dark slides get light-gray dots with a dark-gray selected dot. Light slides get gray
            // dots with a white selected dot.
            IndicatorView indicatorView = new IndicatorView()
            {
                Margin = EvletroThickness.Thickness(0, 20, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                IndicatorColor = currentTutorial.ForegroundColorStyle == Tutorial.ForegroundColor.Dark ? Color.LightGray : Color.Gray,
                SelectedIndicatorColor = currentTutorial.ForegroundColorStyle == Tutorial.ForegroundColor.Dark ? Color.DarkGray : Color.White
            };
            carouselView.IndicatorView = indicatorView;

            ContentView buttonHolder = new ContentView()
            {
                HorizontalOptions = LayoutOptions.End,
                Padding = 10,
                Margin = EvletroThickness.Thickness(0, 0, 12, 0),
            };
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += SkipButton_Tapped;
            buttonHolder.GestureRecognizers.Add(tapGestureRecognizer);
            Label buttonText = new Label() { LineBreakMode = LineBreakMode.NoWrap };
            buttonText.Style = (Application.Current.Resources["LabelMediumStyle"] as Style);
            buttonText.TextColor = currentTutorial.ForegroundColorStyle == Tutorial.ForegroundColor.Dark ? Color.Black : Color.White;
            // With a single slide the label reads "Done >" from the start, because no later
            // position change will update it.
            buttonText.Text = (_tutorials.Count == 1 ? I18n.Get("Done") : I18n.Get("Skip")) + " >";

            buttonHolder.Content = buttonText;

            // Recomputes the label text and all colours for the slide now shown. For example, with
            // 3 slides, position 2 gives "Done >" and positions 0 and 1 give "Skip >".
            carouselView.PositionChanged += (object sender, PositionChangedEventArgs e) =>
            {
                int currentPosition = e.CurrentPosition;
                Tutorial tutorial = _tutorials[currentPosition];
                //Last item?
                buttonText.Text = (currentPosition == (_tutorials.Count - 1) ? I18n.Get("Done") : I18n.Get("Skip")) + " >";
                buttonText.TextColor = tutorial.ForegroundColorStyle == Tutorial.ForegroundColor.Dark ? Color.Black : Color.White;
                indicatorView.IndicatorColor = tutorial.ForegroundColorStyle == Tutorial.ForegroundColor.Dark ? Color.LightGray : Color.Gray;
                indicatorView.SelectedIndicatorColor = tutorial.ForegroundColorStyle == Tutorial.ForegroundColor.Dark ? Color.DarkGray : Color.White;
            };

            controlLayout.Children.Add(indicatorView);
            controlLayout.Children.Add(buttonHolder);
            // Placed in column 0, row 1, on top of the lower part of the carousel.
            layout.Children.Add(controlLayout, 0, 1);

            base.Content = layout;
        }

        /// <summary>
        /// This does the same closing work as the back button, then pops the page off the modal
        /// stack, so the page is expected to be pushed modally.
        /// </summary>
        private async void SkipButton_Tapped(object sender, EventArgs e)
        {
            ProfileManager.Instance.AddAppSetting("TutorialPageShown", "1");
            OnClosed?.Invoke(this, EventArgs.Empty);
            await this.Navigation.PopModalAsync();
        }
    }
}
