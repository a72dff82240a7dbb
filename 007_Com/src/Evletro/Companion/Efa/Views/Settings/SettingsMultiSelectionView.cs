/*
 * Shows a settings list whose rows are toggled on tap, with an error label placed above it. The
 * label's visibility is bound to SelectionErrorLabelIsVisible and the rows come from
 * SelectionEntriesList, both resolved against whatever BindingContext the caller assigns. The
 * layout is built once in the constructor, and the tap handler then flips IsSelected on the row
 * view model, so the selection state lives in the entry view models rather than in this view.
 */
using System;
using Evletro.Companion.Efa.ViewModels.Settings;
using Evletro.Companion.Util;
using Xamarin.Forms;
using Com.Evletro.Common.Extensions;
using I18n = Com.Evletro.Common.I18n.I18n;
using EvletroThickness = Com.Evletro.Common.Views.EvletroThickness;

namespace Evletro.Companion.Efa.Views.Settings
{
    public class SettingsMultiSelectionView : ContentView
    {
        private Label _selectionErrorLabel;
        private ListView _selectionListView;
        private bool _isSelectedItemTap;
        private int _selectedItemIndex;
        /// <summary>
        /// CreateInstance builds whatever type this public static field holds, using its
        /// parameterless constructor. A derived type can be assigned here to change what
        /// CreateInstance returns, but the cast fails for any type that does not derive from this
        /// view.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(SettingsMultiSelectionView);
       

        public static SettingsMultiSelectionView CreateInstance()
        {
            return (SettingsMultiSelectionView) Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public SettingsMultiSelectionView()
        {
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.InitLayout();
        }

        private void InitLayout()
        {
            StackLayout stackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 10,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            _selectionErrorLabel = new Label
            {
                Text = I18n.Get("Settings_MultiSelection_EmptyListError"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = EvletroThickness.Thickness(10, 1, 10, 0),
            };
            // IsVisibleProperty is the inherited VisualElement property, so the label shows or
            // hides as the bound flag changes.
            _selectionErrorLabel.SetBinding(IsVisibleProperty, "SelectionErrorLabelIsVisible");

            _selectionListView = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = DataTemplateManager.Instance.SettingsMultiSelectionDataTemplate,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0),
            };
            // Each item in the bound collection is rendered by the shared multi-selection
            // template, and the tap handler casts those items to
            // SettingsMultiSelectionEntryViewModel.
            _selectionListView.SetBinding(ListView.ItemsSourceProperty, "SelectionEntriesList");
            _selectionListView.ItemTapped += OnItemTapped;

            stackLayout.Children.Add(_selectionErrorLabel);
            stackLayout.Children.Add(_selectionListView);

            this.Content = stackLayout;
        }

        /// <summary>
        /// Reads the list's SelectedItem rather than the tapped item in the event arguments. The
        /// cast throws if the bound items are of another type. Each tap inverts the current flag,
        /// so tapping the same row twice returns it to its first state.
        /// </summary>
        private void OnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
        {
            SettingsMultiSelectionEntryViewModel settingsMultiSelectionEntryViewModel =
                (SettingsMultiSelectionEntryViewModel) _selectionListView.SelectedItem;
            settingsMultiSelectionEntryViewModel.IsSelected =
                !settingsMultiSelectionEntryViewModel.IsSelected;
        }
    }
}
