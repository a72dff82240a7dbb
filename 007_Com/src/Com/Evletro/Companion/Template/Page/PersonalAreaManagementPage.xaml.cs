/*
 * Shows the user's personal-area favourite points as a list and lets them open, delete, reorder
 * and add entries. The rows are view models held in an ObservableCollection that is bound as the
 * ListView's ItemsSource, so changing the collection updates the screen directly. The collection
 * is rebuilt from ProfileManager on every navigation to the page. Each row reports its commands
 * through OnCommandTriggered, which edits the collection and, for reordering or an emptied list,
 * writes the favourites back to ProfileManager. The toolbar's add button opens StopFinderPage, or
 * shows an alert once the configured maximum is reached.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Profile;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.I18n;
using Com.Evletro.Companion.ViewModels.PersonalAreaManagement;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Util;
using Com.Evletro.Common.Views;
using Evletro.Companion.Util;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Helpers;

namespace Com.Evletro.Companion.Template.Page {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalAreaManagementPage : EvletroContentPage, ViewModelListener {
        ListView _listView;
        /// <summary>
        /// Row view models bound as the list's ItemsSource; adding, removing or replacing items
        /// here updates the visible rows without rebinding.
        /// </summary>
        ObservableCollection<PersonalAreaManagementOdvViewModel> _odvCollection = new ObservableCollection<PersonalAreaManagementOdvViewModel>();

        public PersonalAreaManagementPage() {
            this._analyticsPageName = "PersonalAreaManagementPage";
            this.InitializeComponent();
            // Must run before CreatePageLayout, which adds _listView to the layout; if the order
            // were swapped, the layout would receive a null child.
            this.InitListView();

            this.Content = this.CreatePageLayout();
        }

        #region UI

        View CreatePageLayout() {
            StackLayout layout = new StackLayout();
            layout.Children.Add(this.GetInfoLabelView());
            layout.Children.Add(this.GetSeparatorView());
            layout.Children.Add(this._listView);

            return layout;
        }

        Label GetInfoLabelView() {
            Label label = new Label();
            label.Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style;
            label.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["ContentTextColor"];
            label.Text = I18n.Get("PersonalAreaManagementPage_HintLabel");
            label.Margin = EvletroThickness.Thickness(10, 10, 10, 10);
            label.SetAutomationProperties("PersonalAreaManagementPage.Label.InfoLabel");
            label.SetValue(Xamarin.Forms.AutomationProperties.IsInAccessibleTreeProperty, true);

            return label;
        }
        View GetSeparatorView() {
            BoxView box = new BoxView();
            box.HeightRequest = 1;
            box.BackgroundColor = Color.Gray;

            return box;
        }

        void InitListView() {
            this._listView = new EvletroListView() {
                ItemTemplate = DataTemplateManager.Instance.PersonalAreaViewDataTemplate,
                HasUnevenRows = true,
                Margin = EvletroThickness.Thickness(0, 10, 0, 0),
                ItemsSource = this._odvCollection
            };

            this._listView.SetAutomationProperties("PersonalAreaManagementPage.ListView.Points", "");
            this._listView.SetValue(Xamarin.Forms.AutomationProperties.IsInAccessibleTreeProperty, false);

            // Clears the selection after every tap so no row stays highlighted.
            this._listView.ItemTapped += (s, e) => {
                (s as ListView).SelectedItem = null;
            };
        }

        /// <summary>
        /// Rebuilds the rows from the stored favourites, replacing everything currently shown; a
        /// null or empty stored list leaves the page with no rows.
        /// </summary>
        void UpdateListView() {
            List<FavouriteOdv> tmpList = ProfileManager.Instance.GetFavouriteOdvsPersonalArea();
            this._odvCollection.Clear();
            if (tmpList == null || tmpList.Count == 0) {
                return;
            }

            foreach (FavouriteOdv f in tmpList) {
                // Registering this page as listener is what routes each row's commands to
                // OnCommandTriggered.
                this._odvCollection.Add(new PersonalAreaManagementOdvViewModel(f) { ViewModelListener = this });
            }
        }

        #endregion

        #region ViewModelListener

        /// <summary>
        /// Handles row commands by finding the row's favourite in the collection by EqualsForEFA
        /// rather than by reference, so a different instance that compares equal also matches.
        /// </summary>
        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd) {
            PersonalAreaManagementOdvViewModel model = source as PersonalAreaManagementOdvViewModel;
            FavouriteOdv odv = (source as PersonalAreaManagementOdvViewModel).FavouriteOdv;

            if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED)) {
                NavigationManager.Instance.PushAsync(new StopFinderPage(StopFinderPageController.USAGETYPE_PERSONALAREA, odv), false);
            } else if (cmd.CommandAction.Equals(EvletroCommandAction.DELETE)) {
                AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.PERSONALAREA_REMOVE_POINT);
                // Iterates backwards so that RemoveAt does not shift items not yet visited; every
                // matching entry is removed, not just the first.
                for (int i = this._odvCollection.Count - 1; i >= 0; i--) {
                    if (this._odvCollection[i].FavouriteOdv.EqualsForEFA(odv)) {
                        this._odvCollection.RemoveAt(i);
                    }
                }


                // When the last entry is removed, a single dummy favourite with Double.MinValue
                // coordinates is stored and the list is reloaded, so the page shows that dummy row
                // instead of an empty list.
                if (this._odvCollection.Count == 0) {
                    FavouriteOdv fav = new FavouriteOdv(new Odv(Double.MinValue, Double.MinValue));
                    fav.Label = I18n.Get("PersonalArea_OdvDummy1");
                    fav.IsDummy = true;
                    List<FavouriteOdv> tmpList = new List<FavouriteOdv>();
                    tmpList.Add(fav);
                    ProfileManager.Instance.UpdateFavouriteOdvsPersonalArea(tmpList);

                    this.UpdateListView();
                }
            } else if (cmd.CommandAction.Equals(EvletroCommandAction.MOVEUP)) {
                // Ends up holding the index of the last matching row; with no match it stays 0.
                int tmpOdvIndex = 0;
                for (int i = 0; i < this._odvCollection.Count; i++) {
                    if (this._odvCollection[i].FavouriteOdv.EqualsForEFA(odv)) {
                        tmpOdvIndex = i;
                    }
                }

                // The top row cannot move up; an index left at 0 by a failed match also ends here
                // without any change.
                if (tmpOdvIndex == 0) {
                    return;
                }

                // Swaps the row with its predecessor, e.g. moving index 2 up puts it at 1 and the
                // former row 1 at 2.
                PersonalAreaManagementOdvViewModel tmp = this._odvCollection[tmpOdvIndex - 1];
                this._odvCollection[tmpOdvIndex - 1] = model;
                this._odvCollection[tmpOdvIndex] = tmp;

                // Saves the whole list in its new order, not only the two swapped entries.
                List<FavouriteOdv> tmpList = new List<FavouriteOdv>();
                foreach (PersonalAreaManagementOdvViewModel o in this._odvCollection) {
                    tmpList.Add(o.FavouriteOdv);
                }

                ProfileManager.Instance.UpdateFavouriteOdvsPersonalArea(tmpList);
            } else if (cmd.CommandAction.Equals(EvletroCommandAction.MOVEDOWN)) {
                int tmpOdvIndex = 0;
                for (int i = 0; i < this._odvCollection.Count; i++) {
                    if (this._odvCollection[i].FavouriteOdv.EqualsForEFA(odv)) {
                        tmpOdvIndex = i;
                    }
                }

                // The bottom row cannot move down.
                if (tmpOdvIndex == this._odvCollection.Count - 1) {
                    return;
                }

                // Swaps the row with its successor, e.g. in a 3-row list index 0 moves to 1 and
                // the former row 1 moves to 0.
                PersonalAreaManagementOdvViewModel tmp = this._odvCollection[tmpOdvIndex + 1];
                this._odvCollection[tmpOdvIndex + 1] = model;
                this._odvCollection[tmpOdvIndex] = tmp;

                List<FavouriteOdv> tmpList = new List<FavouriteOdv>();
                foreach (PersonalAreaManagementOdvViewModel o in this._odvCollection) {
                    tmpList.Add(o.FavouriteOdv);
                }

                ProfileManager.Instance.UpdateFavouriteOdvsPersonalArea(tmpList);
            }
        }

        #endregion

        #region EvletroContentPage

        protected override void OnAppearing() {
            // Records a user-tracking event each time the page appears.
            AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.PERSONAL_AREA, null);
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType) {
            base.OnNavigatedTo(mode, previousPageType);

            // Reloads after the base handling so that the rows reflect the stored favourites every
            // time the page is navigated to.
            UpdateListView();
        }


        protected override void UpdateToolbar() {
            // Cleared first so that repeated calls don't add duplicate buttons.
            this.ToolbarItems.Clear();

            ToolbarItem addItem = new ToolbarItem(I18n.Get("Add"), ImageHelper.GetIconPath("toolbar_add_via"), () => {
                // The limit counts the rows currently shown; when it is reached, the alert is
                // shown instead of navigating.
                if (this._odvCollection.Count < AppConfig.Instance.PersonalArea_MaxNumberOfOdvs) {
                    AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.PERSONALAREA_ADD_POINT_CLICKED);
                    NavigationManager.Instance.PushAsync(new StopFinderPage(StopFinderPageController.USAGETYPE_PERSONALAREA), false);
                } else {
                    // The alert is dispatched through MainThreadHelper because it is a UI call.
                    MainThreadHelper.InvokeOnMainThread(() => {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("PersonalAreaManagementPage_MaxNumberPopupText"), I18n.Get("Confirm"));
                    });
                }
            }, ToolbarItemOrder.Primary);

            addItem.SetAutomationProperties(
                    "PersonalAreaManagementPage.Toolbar.Add",
                    I18n.Get("Add"));

            this.ToolbarItems.Add(addItem);
        }
        #endregion
    }
}
