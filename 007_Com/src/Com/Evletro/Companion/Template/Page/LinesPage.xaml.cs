/*
 * Lets the user search lines by text and shows either the stored search history (when the text is
 * empty) or the search results in one list. The layout is built in code by CreatePageLayout. Each
 * text change either loads the history from LinesPageController straight away or asks the
 * controller to request lines. The controller reports back through OnCommandTriggered, which swaps
 * the list's ItemsSource, shows the "no result" message or opens the error assistant view. The
 * mode chosen at construction sets the controller's Purpose string, hides line descriptions in
 * Infocenter mode when configured, and decides what happens when a line is selected.
 */
using System;
using System.Collections.ObjectModel;
using Com.Evletro.Common.Commands;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Efa.Views.Lines;
using Com.Evletro.Companion.Util;
using Com.Evletro.Companion.ViewModels.Lines;
using Evletro.Companion.Util;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.UserEngagement;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class LinesPage : EvletroAnchorPage, PageControllerListener
    {
        /// <summary>
        /// Selects both the Purpose string given to the controller and the action taken on
        /// ITEM_SELECTED: push a stop sequence page, or store the line and pop back.
        /// </summary>
        public enum LinePageMode
        {
            StandardLinePage,
		    Notification,
		    Infocenter
		}
        const string HISTORYTEMPLATE = "HISTORYTEMPLATE";
        const string SEARCHTEMPLATE = "SEARCHTEMPLATE";

        /// <summary>
        /// Shares grid row 2 with the list and the information label. Its content is set by
        /// SHOW_ERROR_ASSISTANT and cleared by HIDE_ERROR_ASSISTANT or by any text change.
        /// </summary>
        private ContentView _errorAssistentLayout;
        private ListView _listView;
        private Label _resultLabel;
        private Label _resultInformation;
        private LinesPageController _linesPageController;
        private EvletroEntry _searchBar;
        /// <summary>
        /// Must be assigned before Init runs, because Init reads it to pick the controller's
        /// Purpose.
        /// </summary>
        private LinePageMode _linePageMode;

        public LinesPage()
        {
            // The parameterless constructor always uses the standard mode, so selecting a line
            // opens its stop sequence.
            _linePageMode = LinePageMode.StandardLinePage;
            Init();
        }

        public LinesPage(LinePageMode linePagemode)
        {
            _linePageMode = linePagemode;
            Init();
        }

        /// <summary>
        /// Shared by both constructors. It maps the mode to a Purpose string: for example,
        /// Notification gives "Push", Infocenter gives "InfoCenter" and the standard mode gives
        /// "Lines".
        /// </summary>
        private void Init()
        {
            _analyticsPageName = "LinesPage";
            InitializeComponent();

            string purpose = "Lines";
            if (_linePageMode == LinePageMode.Notification)
            {
                purpose = "Push";
            }
            else if (_linePageMode == LinePageMode.Infocenter)
            {
                purpose = "InfoCenter";
            }

            // The page passes itself as the listener, so the controller's commands come back to
            // OnCommandTriggered.
            _linesPageController = new LinesPageController(this) { Purpose = purpose };
        }
        /// <summary>
        /// Uses three rows: the search bar (Auto), the optional history or result header (Auto) and
        /// the list area (Star). When the header is not configured, row 1 stays empty and its Auto
        /// height collapses.
        /// </summary>
        protected override View CreatePageLayout()
        {
            var template = new Grid { RowSpacing = 0 };
            template.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            template.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            template.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            template.SetAutomationProperties("Lines.Page");

            var searchBarLayout = new Grid
            {
                Padding = new Thickness(0, 0, 0, 10),
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"]
            };
            // The label takes its natural width and the entry fills the remaining width.
            searchBarLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            searchBarLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchBarLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var lbl_linessearchBar = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("Lines_SearchbarLabel"),
                TextColor = (Color)Application.Current.Resources["ToolbarElementColor"],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0)
            };
            lbl_linessearchBar.SetAutomationProperties("LinesPage.Label.Searchbar");

            _searchBar = new EvletroEntry
            {
                Placeholder = I18n.Get("Lines_SearchbarPlaceholder"),
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0),
            };

            _searchBar.Focused += (sender, e) =>
            {
                UserEngagementManager.Instance.HitTag(UserEngagementTags.LINESPAGE_LINEINPUT_FOCUSED);
            };

            _searchBar.SetAutomationProperties("LinesPage.EvletroSearchBar.Searchbar");

            // The text color is set only on Android, so other platforms keep the entry's default
            // text color.
            if (Device.RuntimePlatform == Device.Android)
            {
                _searchBar.TextColor = (Color)Application.Current.Resources["ToolbarElementColor"];
            }

            // Fires on every keystroke, so each character typed either reloads the history or
            // sends a new request to the controller.
            _searchBar.TextChanged += OnSearchBarTextChanged;

            searchBarLayout.Children.Add(lbl_linessearchBar, 0, 0);
            searchBarLayout.Children.Add(_searchBar, 1, 0);

            var resultLayout = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["SecondaryColor"],
            };

            // The header row has a fixed height of 50, whatever the size of its label.
            resultLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            _resultLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("Lines_History_Label"),
                TextColor = (Color)Application.Current.Resources["SecondaryTextColor"],
                VerticalOptions = LayoutOptions.Center,
                Margin = 10
            };
            _resultLabel.SetAutomationProperties("LinesPage.Label.History");

            resultLayout.Children.Add(_resultLabel);

            // Hidden at first. It shows the "no history" or "no result" message in the same cell
            // as the list.
            _resultInformation = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                IsVisible = false,
                Margin = EvletroThickness.Thickness(10, 20, 10, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
            };
            _resultInformation.SetAutomationProperties("LinesPage.Label.ResultInformation");

            _listView = new EvletroListView { SeparatorVisibility = SeparatorVisibility.None, HasUnevenRows = true, VerticalOptions = LayoutOptions.FillAndExpand };
            _listView.SetAutomationProperties("LinesPage.ListView.Results", I18n.Get("Accessibility_ResultList"));

            // The selector picks between the history and search data templates from
            // DataTemplateManager for each item.
            _listView.ItemTemplate = new LinesTemplateSelector
            {
                HistoryTemplate = DataTemplateManager.Instance.LinesViewHistoryDataTemplate,
                SearchTemplate = DataTemplateManager.Instance.LinesViewSearchDataTemplate
            };
            _listView.ItemTapped += OnItemTapped;

            _errorAssistentLayout = new ContentView { VerticalOptions = LayoutOptions.Start };

            // The list, the information label and the error assistant all sit in row 2. They are
            // drawn in the order added, and their visibility is toggled so that the relevant one
            // shows.
            template.Children.Add(searchBarLayout, 0, 0);
            if (CompanionAppConfig.Instance.LinesPage_Show_History_Label)
                template.Children.Add(resultLayout, 0, 1);
            template.Children.Add(_listView, 0, 2);
            template.Children.Add(_resultInformation, 0, 2);
            template.Children.Add(_errorAssistentLayout, 0, 2);

            return template;
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null; // hides selection
        }

        /// <summary>
        /// Clears the list and any error assistant first, so old results never stay visible while a
        /// new request is pending.
        /// </summary>
        private void OnSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            _listView.ClearValue(ItemsView<Cell>.ItemsSourceProperty);
            if(_errorAssistentLayout != null)
            {
                _errorAssistentLayout.Content = null;
            }

            if (_searchBar.Text.Equals(string.Empty))
            {
                ObservableCollection<FavouriteLineViewModel> tempLineList = _linesPageController.GetSearchLinesHistory();

                // In Infocenter mode, when the config flag is off, the description and validity of
                // each history item are hidden before the items are bound.
                if (tempLineList != null && _linePageMode.Equals(LinePageMode.Infocenter) && !AppConfig.Instance.InfoCenter_ShowLineDescriptionInSearch)
                {
                    foreach (var line in tempLineList)
                    {
                        line.LineDescriptionVisibility = false;
                        line.ValidityVisibility = false; 
                    }
                }

                // With a null history, the list stays cleared and the header text is left as it
                // was.
                if (tempLineList == null) return;
                // With an empty history, only the message is shown. The list keeps the cleared
                // source from the start of the method.
                if (tempLineList.Count == 0)
                {
                    _resultInformation.Text = I18n.Get("Lines_Label_NoHistory");
                    _resultInformation.IsVisible = true;
                }
                else
                {
                    _resultInformation.IsVisible = false;
                    _listView.ItemsSource = tempLineList;
                    _listView.IsVisible = true;
                }

                _resultLabel.Text = I18n.Get("Lines_History_Label");
            }
            else
            {
                // The results do not come back here. They arrive later as an UPDATESEARCH command.
                _linesPageController.RequestLines(_searchBar.Text);
                _resultLabel.Text = I18n.Get("Lines_Result_Label");
            }
        }

        /// <summary>
        /// Reloads the history only when the search text is null or empty. A page that comes back
        /// with a typed query keeps its current results.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_searchBar != null && (_searchBar.Text != null && _searchBar.Text.Equals("") || _searchBar.Text == null))
            {
                var lineHistory = _linesPageController.GetSearchLinesHistory();
                if (lineHistory == null) return;
                if (_linePageMode.Equals(LinePageMode.Infocenter) && !AppConfig.Instance.InfoCenter_ShowLineDescriptionInSearch)
                {
                    foreach (var line in lineHistory)
                    {
                        line.LineDescriptionVisibility = false;
                        line.ValidityVisibility = false;
                    }
                }

                // Binds the history even when it is empty, and then decides whether the "no
                // history" message shows.
                _listView.ItemsSource = lineHistory;

                if (lineHistory.Count == 0)
                {
                    _resultInformation.Text = I18n.Get("Lines_Label_NoHistory");
                    _resultInformation.IsVisible = true;
                }
                else
                {
                    _resultInformation.IsVisible = false;
                }
            }
            ((MainPage)Application.Current.MainPage).IsPresentedChanged += MainPage_IsPresentedChanged;
        }

        protected override void OnDisappearing()
        {
            ((MainPage)Application.Current.MainPage).IsPresentedChanged -= MainPage_IsPresentedChanged;
            base.OnDisappearing();
        }

        /// <summary>
        /// Takes focus away from the search entry whenever the main page's presented state changes.
        /// </summary>
        private void MainPage_IsPresentedChanged(object sender, EventArgs e)
        {
            if (_searchBar != null) _searchBar.Unfocus();
        }

        #region PageControllerListener

        /// <summary>
        /// All work is marshalled to the main thread, because each branch changes UI elements.
        /// </summary>
        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATESEARCH))
                {
                    var temp = new ObservableCollection<FavouriteLineViewModel>();
                    temp =
                        _linesPageController.GetSearchLines();
                    // With results, the list is bound and shown. With none, the message is shown
                    // and the list keeps the empty source set when the text changed.
                    if (temp.Count > 0)
                    {
                        _resultInformation.IsVisible = false;
                        _listView.ItemsSource = temp;
                        _listView.IsVisible = true;
                        
                    }
                    else
                    {
                        _resultInformation.Text = I18n.Get("Lines_Label_NoResult");
                        _resultInformation.IsVisible = true;
                    }

                    // Applies the same Infocenter rule as the history path, but here only after
                    // the collection has been bound.
                    if (_linePageMode.Equals(LinePageMode.Infocenter) && !AppConfig.Instance.InfoCenter_ShowLineDescriptionInSearch)
                    {
                        foreach (var line in temp)
                        {
                            line.LineDescriptionVisibility = false;
                            line.ValidityVisibility = false;
                        }
                    }
                }
                else if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATEHISTORY))
                {
                    _resultInformation.IsVisible = false;
                    _listView.ItemsSource = _linesPageController.GetSearchLinesHistory();
                }

                else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_ERROR_ASSISTANT))
                {
                    // The parameters come from the command. The generated view takes over the
                    // area, and the list and message are hidden.
                    ErrorAssistantParameters parameters = (ErrorAssistantParameters)cmd.GetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER);
                    _errorAssistentLayout.Content = ErrorAssistant.GenerateErrorAssistantView(parameters);
                    _listView.IsVisible = false;
                    _resultInformation.IsVisible = false;
                }
                else if (cmd.CommandAction.Equals(EvletroCommandAction.HIDE_ERROR_ASSISTANT))
                {
                    // Only the list is made visible again. The information label stays hidden
                    // until a later update shows it.
                    _errorAssistentLayout.Content = null;
                    _listView.IsVisible = true;
                }
                else if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED))
                {
                    // The command is expected to carry a FavouriteLine under the LINE parameter.
                    FavouriteLine line = (FavouriteLine)cmd.GetParameter(EvletroCommandParameter.LINE);
                    if (_linePageMode.Equals(LinePageMode.StandardLinePage))
                    {
                        // The last line is recorded after the push call is made. The push is not
                        // awaited.
                        NavigationManager.Instance.PushAsync(new LinesStopSequencePage(line, AppConfig.Instance.Lines_GeoObject_LineReqTypeFromSearch), false, false);

                        ProfileManager.Instance.UpdateLastLine(line);
                    }
                    else if (_linePageMode.Equals(LinePageMode.Notification) || _linePageMode.Equals(LinePageMode.Infocenter))
                    {
                        // Notification mode records the line as the last line and Infocenter mode
                        // does not. Both modes store it as the global value "NotificationLine" and
                        // then pop back to the previous page.
                        if (!_linePageMode.Equals(LinePageMode.Infocenter))
                        {
                            ProfileManager.Instance.UpdateLastLine(line);
                        }
                        GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("NotificationLine", line);
                        NavigationManager.Instance.PopAsync();
                    }
                }

            });
        }
        #endregion
    }
}
