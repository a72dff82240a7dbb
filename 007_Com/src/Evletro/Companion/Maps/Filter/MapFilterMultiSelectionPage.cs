/*
 * A page that lets the user pick several entries for one filter key. From top to bottom it shows a
 * translated title, a summary, "select all" and "deselect all" buttons, and the controller's list
 * view. The constructor creates the controller, then the layout, then adds the entries, then
 * places the list. When the page disappears, the controller saves the selection.
 */
using System.Collections.Generic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Efa.Views.Settings;
using Xamarin.Forms;

namespace Evletro.Companion.Maps.Filter
{
    public class MapFilterMultiSelectionPage : EvletroContentPage
    {
        protected MapFilterMultiSelectionPageController _mapFilterMultiSelectionPageController;
        protected readonly string _key;

        private Grid _contentLayout;
        private Grid _rootLayout;

        /// <summary>
        /// states holds optional starting values by entry id. The base controller uses them only
        /// for entries that have no stored setting.
        /// </summary>
        public MapFilterMultiSelectionPage(string key, Dictionary<string, string> entries, Dictionary<string, bool> states=null)
        {
            _key = key;
            Init(entries, states);
        }
        
        /// <summary>
        /// Called from the base constructor, so an override runs before the subclass's constructor
        /// body and can rely only on _key.
        /// </summary>
        protected virtual void InitPageController()
        {
            _mapFilterMultiSelectionPageController = new MapFilterMultiSelectionPageController(_key);
        }

        private void Init(Dictionary<string, string> entries, Dictionary<string, bool> states)
        {
            Title = I18n.Get($"Settings_{_key}_Title");
            
            InitPageController();
            InitLayout();
            
            // Entries are added on the main thread, possibly after this call returns.
            _mapFilterMultiSelectionPageController.AddEntries(entries, states);
            
            // The content grid now has a 1-unit row and a star row; the list view goes into the
            // star row.
            _contentLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // Row 0 is the 1-unit spacer added in InitLayout, so the list goes into row 1, which
            // takes the rest of the height.
            _contentLayout.Children.Add(_mapFilterMultiSelectionPageController.SettingsMultiSelectionView, 0, 1);
        }

        /// <summary>
        /// The root grid has one column and four rows: three Auto rows for the summary and the two
        /// buttons, and a star row that fills the rest with the content grid.
        /// </summary>
        public virtual void InitLayout()
        {
            _rootLayout = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition() {Height = GridLength.Auto},
                    new RowDefinition() {Height = GridLength.Auto},
                    new RowDefinition() {Height = GridLength.Auto},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition() {Width = GridLength.Auto}
                },
                BackgroundColor = Color.White
            };
            
            Label mapFilterDescriptionLabel = new Label()
            {
                Text = I18n.Get($"MapFilter_{_key}_Summary"),
                Margin = EvletroThickness.Thickness(10, 1, 10, 0)
            };

            // The buttons only change the view model. Nothing is saved until the page disappears.
            SettingsButton selectAllButton = new SettingsButton(I18n.Get("Settings_MultiSelection_SelectAll"), null,
                delegate
                {
                    _mapFilterMultiSelectionPageController.SelectAll();
                });

            SettingsButton deselectAllButton = new SettingsButton(I18n.Get("Settings_MultiSelection_DeSelectAll"),
                null,
                delegate
                {
                    _mapFilterMultiSelectionPageController.DeSelectAll();
                });

            _contentLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = EvletroThickness.Thickness(10, 10, 10, 0)
            };

            _contentLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) });

            _rootLayout.Children.Add(mapFilterDescriptionLabel, 0, 0);
            _rootLayout.Children.Add(selectAllButton.GetView(), 0, 1);
            _rootLayout.Children.Add(deselectAllButton.GetView(), 0, 2);
            _rootLayout.Children.Add(_contentLayout, 0, 3);

            Content = _rootLayout;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The save runs after the base handler on every disappearance of the page.
            _mapFilterMultiSelectionPageController.SaveSelectedSettingsStringToPreferences();
        }
    }
}
