/*
 * An abstract Xamarin.Forms grid that shows or hides a selection panel from a pull handler and
 * highlights the chosen entry, either by label text color or by swapping an icon image. The
 * constructor reads colors from application resources, falling back to the secondary theme colors
 * for the closed state, and loads the inactive icon images. Subclasses must create the pull
 * handler, selection grid, labels, icons and inactive-icon map in Init before selecting or
 * toggling, because those methods use these fields directly. ToggleState flips a private opened
 * flag, and both label and icon selection write SelectedIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Companion.Views
{
    public abstract class SelectionPullHandlerView : Grid
    {
        /// <summary>
        /// Starts false, so the first ToggleState call opens the panel.
        /// </summary>
        private bool _currentStateOpened;

        protected PullHandlerView _pullHandlerView;
        protected Grid _selectionGrid;
        protected BoxView _selectionGridVisibilityIndicator;

        protected Color _closedBackgroundColor;
        protected Color _closedForegroundColor;
        protected Color _openedBackgroundColor;
        protected Color _openedForegroundColor;
        /// <summary>
        /// Nullable because its resource key is optional; when it is null, ToggleState uses
        /// _openedForegroundColor for the opened pull handler.
        /// </summary>
        protected Color? _openedPullHandlerViewForegroundColor;
        protected Color _selectedForegroundColor;

        protected ImageSource _selectionPullHandlerIconMap;
        protected ImageSource _selectionPullHandlerIconConnections;
        protected ImageSource _selectionPullHandlerIconOdvs;

        protected List<Label> _labels;
        protected List<Image> _icons;
        /// <summary>
        /// Keyed by the TripSelectionPullHandlerView MAP, CONNECTIONS and ODVS constants;
        /// SelectIcon resets only the keys that are present.
        /// </summary>
        protected Dictionary<int, Image> _inactiveIcons;

        /// <summary>
        /// -1 means nothing is selected until SelectLabel or SelectIcon sets it.
        /// </summary>
        public int SelectedIndex { get; set; } = -1;

        public SelectionPullHandlerView()
        {
            if (Application.Current.Resources.ContainsKey("OdvSelectionPullHandlerViewClosedBackgroundColor"))
            {
                _closedBackgroundColor = (Color)Application.Current.Resources["OdvSelectionPullHandlerViewClosedBackgroundColor"];
            }
            else
            {
                _closedBackgroundColor = (Color)Application.Current.Resources["SecondaryColor"];
            }

            if (Application.Current.Resources.ContainsKey("OdvSelectionPullHandlerViewClosedForegroundColor"))
            {
                _closedForegroundColor = (Color)Application.Current.Resources["OdvSelectionPullHandlerViewClosedForegroundColor"];
            }
            else
            {
                _closedForegroundColor = (Color)Application.Current.Resources["SecondaryTextColor"];
            }

            // Read without a ContainsKey fallback, so these resource keys must exist.
            _openedBackgroundColor = (Color)Application.Current.Resources["OdvSelectionPullHandlerViewOpenedBackgroundColor"];
            _openedForegroundColor = (Color)Application.Current.Resources["OdvSelectionPullHandlerViewOpenedForegroundColor"];

            if (Application.Current.Resources.ContainsKey("OdvSelectionPullHandlerViewOpenedPullhandlerForegroundColor"))
            {
                _openedPullHandlerViewForegroundColor = (Color)Application.Current.Resources["OdvSelectionPullHandlerViewOpenedPullhandlerForegroundColor"];
            }

            _selectedForegroundColor = (Color)Application.Current.Resources["OdvSelectionPullHandlerViewSelectedForegroundColor"];

            _selectionPullHandlerIconMap = ImageHelper.GetImageSource("selectionpullhandler_inactive_map", true);
            _selectionPullHandlerIconConnections = ImageHelper.GetImageSource("selectionpullhandler_inactive_connections", true);
            _selectionPullHandlerIconOdvs = ImageHelper.GetImageSource("selectionpullhandler_inactive_odvs", true);
        }

        protected abstract void Init();

        protected virtual void PullHandlerView_OnClick(object sender, EventArgs e)
        {
            ToggleState();
        }

        public virtual void SelectIndex(int index)
        {
            // Out-of-range indices, such as -1 or _labels.Count, are ignored, and SelectedIndex
            // keeps its previous value.
            if (index >= 0 && index < _labels.Count)
            {
                SelectLabel(_labels[index]);
            }
        }

        protected void SelectLabel(Label label)
        {
            // Resets every label to the opened color first, so only the new label stays
            // highlighted.
            foreach (Label label1 in _labels)
            {
                label1.TextColor = _openedForegroundColor;
            }

            label.TextColor = _selectedForegroundColor;

            // If the label is not in _labels, it is still recolored, but IndexOf sets
            // SelectedIndex to -1.
            SelectedIndex = _labels.IndexOf(label);
        }

        protected void SelectIcon(Image icon, int selectIndex)
        {
            // Puts every mapped icon back on its inactive image before one is activated.
            if (_inactiveIcons.ContainsKey(TripSelectionPullHandlerView.CONNECTIONS))
            {
                _inactiveIcons[TripSelectionPullHandlerView.CONNECTIONS].Source = _selectionPullHandlerIconConnections;
            }

            if (_inactiveIcons.ContainsKey(TripSelectionPullHandlerView.ODVS))
            {
                _inactiveIcons[TripSelectionPullHandlerView.ODVS].Source = _selectionPullHandlerIconOdvs;
            }

            if (_inactiveIcons.ContainsKey(TripSelectionPullHandlerView.MAP))
            {
                _inactiveIcons[TripSelectionPullHandlerView.MAP].Source = _selectionPullHandlerIconMap;
            }

            // A selectIndex that matches none of the three constants gives the icon no active
            // image here.
            if (selectIndex.Equals(TripSelectionPullHandlerView.MAP))
            {
                icon.Source = ImageHelper.GetImageSource("selectionpullhandler_active_map", true);
            }

            else if (selectIndex.Equals(TripSelectionPullHandlerView.CONNECTIONS))
            {
                icon.Source = ImageHelper.GetImageSource("selectionpullhandler_active_connections", true);
            }

            else if (selectIndex.Equals(TripSelectionPullHandlerView.ODVS))
            {
                icon.Source = ImageHelper.GetImageSource("selectionpullhandler_active_odvs", true);
            }

            // Taken from the icon's position in _icons rather than from selectIndex, so the two
            // can differ.
            SelectedIndex = _icons.IndexOf(icon);
        }

        protected void ToggleState()
        {
            if (_currentStateOpened)
            {
                // Closing hides the grid and shows the indicator only when the config flag is set
                // and an indicator exists.
                _selectionGrid.IsVisible = false;
                if (AppConfig.Instance.DeparturesAndTrips_ShowPullHandlerVisbilityIndicator && _selectionGridVisibilityIndicator != null) _selectionGridVisibilityIndicator.IsVisible = true;
                _pullHandlerView.ForegroundColor = _closedForegroundColor;
                _pullHandlerView.FillColor = _closedBackgroundColor;
            }
            else
            {
                _selectionGrid.IsVisible = true;
                if (_selectionGridVisibilityIndicator != null) _selectionGridVisibilityIndicator.IsVisible = false;
                // For example, with no optional pull-handler resource, the opened handler uses the
                // same foreground color as the unselected labels.
                _pullHandlerView.ForegroundColor = _openedPullHandlerViewForegroundColor ?? _openedForegroundColor;
                _pullHandlerView.FillColor = _openedBackgroundColor;
            }

            // The flag is flipped after the UI changes, so each branch reads the state that
            // applied before the click.
            _currentStateOpened = !_currentStateOpened;
        }
    }
}
