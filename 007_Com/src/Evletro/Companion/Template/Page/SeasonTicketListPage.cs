/*
 * Shows the user's season tickets under a localized section header, as a list driven by a
 * SeasonTicketPageController. The constructor creates the controller, registers the page as its
 * listener, builds the layout and then asks the controller to load tickets. The controller reports
 * back through OnCommandTriggered: an UPDATE rebuilds the list from the controller's
 * SeasonTickets, and an ITEM_SELECTED closes the page. Each ticket row gets a view model whose
 * listener is the same controller, so row events go back to the controller rather than to the
 * page.
 */
using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.ViewModels.Ticketing;
using Evletro.Companion.Controller.Page;
using Xamarin.Forms;

namespace Evletro.Companion.Template.Page
{
    public class SeasonTicketListPage : EvletroAnchorPage, PageControllerListener
    {
        /// <summary>
        /// CreateInstance builds whatever type is stored here, so assigning a subclass type makes
        /// every CreateInstance call return that subclass; the type needs a public parameterless
        /// constructor and must derive from SeasonTicketListPage, or the cast fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(SeasonTicketListPage);
        public static SeasonTicketListPage CreateInstance()
        {
            return (SeasonTicketListPage)Activator.CreateInstance(TEMPLATE_TYPE);
        }
        protected SeasonTicketPageController _seasonTicketPageController;

        protected StackLayout _mainSectionStackLayout;
        protected StackLayout _rootLayout;

        public SeasonTicketListPage()
        {
            _analyticsPageName = "SeasonTicketListPage";
            // The listener is set before LoadSeasonTickets, and the layout is built before it too,
            // so a result reported straight away can already reach OnCommandTriggered and fill
            // _mainSectionStackLayout.
            _seasonTicketPageController = SeasonTicketPageController.CreateInstance();
            _seasonTicketPageController.ControllerListener = this;
            InitLayout();
            InitContent();
            _seasonTicketPageController.LoadSeasonTickets();
        }

        void InitContent()
        {

        }
        /// <summary>
        /// Requires _rootLayout to have been created by CreatePageLayout already, since the scroll
        /// view is added to its children here.
        /// </summary>
        protected virtual void InitLayout()
        {
            var scrollLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical
            };
            ScrollView scrollView = new ScrollView()
            {
                Content = scrollLayout
            };
            _rootLayout.Children.Add(scrollView);
            // Ticket rows go into this inner stack, which sits below the header inside the scroll
            // layout, so refilling it never removes the header.
            _mainSectionStackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical
            };

            View sectionHeaderView = GetSectionHeaderView(I18n.Get("SeasonTicketList_AvailableSection_Header"));

            scrollLayout.Children.Add(sectionHeaderView);
            scrollLayout.Children.Add(_mainSectionStackLayout);
        }
        protected override View CreatePageLayout()
        {
            _rootLayout = new StackLayout();
            Title = I18n.Get("Title_SeasonTicketListPage");
            return _rootLayout;
        }

        /// <summary>
        /// Builds a grid with two columns and three rows: a one-unit divider row on top, the label
        /// in the auto-height middle row and column 0, and another one-unit divider row below; both
        /// dividers span the two columns.
        /// </summary>
        protected View GetSectionHeaderView(string text)
        {
            Grid grid = new Grid()
            {
                Margin = EvletroThickness.Thickness(16, 16, 16, 0),
                BackgroundColor = Color.FromHex("#ffe0e0e0")
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            grid.RowDefinitions.Add(new RowDefinition() { Height = 1 });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = 1 });

            BoxView topDivider = new BoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("#ffb9b9b9")
            };
            topDivider.SetValue(Grid.ColumnSpanProperty, 2);
            topDivider.SetValue(Grid.ColumnProperty, 0);
            topDivider.SetValue(Grid.RowProperty, 0);
            grid.Children.Add(topDivider);

            var textLabel = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                Text = text,
                Margin = EvletroThickness.Thickness(8, 10),
                TextColor = Color.FromHex("#ff124967")
            };
            grid.Children.Add(textLabel, 0, 1);

            BoxView bottomDivider = new BoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("#ffb9b9b9")
            };
            bottomDivider.SetValue(Grid.ColumnSpanProperty, 2);
            bottomDivider.SetValue(Grid.ColumnProperty, 0);
            bottomDivider.SetValue(Grid.RowProperty, 2);
            grid.Children.Add(bottomDivider);

            return grid;
        }

        /// <summary>
        /// Command actions other than UPDATE and ITEM_SELECTED are ignored.
        /// </summary>
        public void OnCommandTriggered(PageController source, Com.Evletro.Common.Commands.EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(Com.Evletro.Common.Commands.EvletroCommandAction.UPDATE))
            {
                FillSeasonTickets();
            }
            else if (cmd.CommandAction.Equals(Com.Evletro.Common.Commands.EvletroCommandAction.ITEM_SELECTED))
            {
                NavigationManager.Instance.PopAsync();
            }
        }

        /// <summary>
        /// Called on each UPDATE, so the old rows are cleared first; without that, every update
        /// would append a second copy of the list.
        /// </summary>
        private void FillSeasonTickets()
        {
            _mainSectionStackLayout.Children.Clear();

            // A null or empty ticket list gets a fixed text label plus a divider instead of rows,
            // and the method stops there.
            if (_seasonTicketPageController.SeasonTickets == null || _seasonTicketPageController.SeasonTickets.Count <= 0)
            {
                Label noTicketLabel = new Label
                {
                    Margin = new Thickness(16, 16, 16, 0),
                    Text = "Keine Zeitkarte hinterlegt.",
                    TextColor = Color.Black
                };
                BoxView boxView = new BoxView()
                {
                    Margin = new Thickness(16, 16, 16, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1,
                    BackgroundColor = Color.FromHex("#ffb9b9b9"),
                };
                _mainSectionStackLayout.Children.Add(noTicketLabel);
                _mainSectionStackLayout.Children.Add(boxView);
                return;
            }

            foreach (SeasonTicket seasonTicket in _seasonTicketPageController.SeasonTickets)
            {
                var treeItemViewOnlyTitle = new Efa.Views.Tickets.SeasonTicketView();
                var viewmodel = new SeasonTicketViewModel(seasonTicket);
                // Row view models report to the controller, not to this page.
                viewmodel.ViewModelListener = _seasonTicketPageController;
                treeItemViewOnlyTitle.BindingContext = viewmodel;
                _mainSectionStackLayout.Children.Add(treeItemViewOnlyTitle);
            }
        }

    }
}
