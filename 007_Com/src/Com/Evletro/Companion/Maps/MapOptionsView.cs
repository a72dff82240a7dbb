using Com.Evletro.Companion.Maps.Filter;
using Com.Evletro.Common.Maps;
using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Common.Util;
using Evletro.Companion.Maps.Filter;
using System;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Maps
{
    /// <summary>
    /// Option View to display filter and additional properties.
    /// </summary>
    public class MapOptionsView : StackLayout
    {
        /// <summary>
        /// Default Type for creating an instance.
        /// Can be set from outside to modify the default view.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(MapOptionsView);

        /// <summary>
        /// Factory method to create instances of this view.
        /// </summary>
        public static MapOptionsView CreateInstance(Command command)
        {
            // TEMPLATE_TYPE must be a MapOptionsView subtype with a public constructor that takes
            // a Command, otherwise this throws at runtime.
            return (MapOptionsView)Activator.CreateInstance(TEMPLATE_TYPE, command);
        }

        /// <summary>
        /// Event when map filter state changes. Sends the serialized list of current states.
        /// </summary>
        public event EventHandler<string> MapFilterStateChanged;

        /// <summary>
        /// Event when map layer state changes. Sends the serialized selected configuration name.
        /// </summary>
        public event EventHandler<string> MapLayerSelected;

        /// <summary>
        /// View which contains the content and is scorllable.
        /// </summary>
        protected StackLayout _contentLayout = new StackLayout();


        /// <summary>
        /// closeCommand is accepted to match the factory signature but is not used here.
        /// </summary>
        public MapOptionsView(Command closeCommand)
        {
            // The scroll container must exist before content is added to _contentLayout.
            InitLayout();
            InitContent();
        }

        /// <summary>
        /// Add view abour map selection.
        /// </summary>
        protected void AddMapSelectionOptionsView()
        {
            var selectionView = MapOptionsMapSelectionView.CreateInstance();
            selectionView.MapLayerSelected += OnMapLayerSelected;
            _contentLayout.Children.Add(selectionView);
        }

        /// <summary>
        /// Add view about filter options.
        /// </summary>
        protected void AddMapFilterView()
        {
            var filterView = MapOptionsFilterView.CreateInstance();
            // Removing the handler first stops it from being attached twice.
            filterView.MapFilterStateChanged -= OnMapFilterStateChanged;
            filterView.MapFilterStateChanged += OnMapFilterStateChanged;
            _contentLayout.Children.Add(filterView);
        }

        /// <summary>
        /// Initialization for the main layout.
        /// </summary>
        protected virtual void InitLayout()
        {
            var scrollView = new ScrollView();
            scrollView.Content = _contentLayout;
            Children.Add(scrollView);
        }

        /// <summary>
        /// Initialization of content - containing user settings.
        /// </summary>
        protected virtual void InitContent()
        {

            // Clearing first lets InitContent be called again without duplicating child views.
            _contentLayout.Children.Clear();
            // The layer picker appears only when there is more than one map configuration to
            // choose from.
            if (CommonMapHandler.DefaultMapConfigs != null && CommonMapHandler.DefaultMapConfigs.Count > 1)
            {
                AddMapSelectionOptionsView();
            }

            // The filter section is left out entirely when no filters are configured.
            if (AppConfig.Instance.Map_FilterList.Count > 0)
            {
                AddMapFilterView();
            }
  
            BackgroundColor = Color.White;
        }

        private void OnMapFilterStateChanged(object sender, string e)
        {
            // The sender is passed through, so subscribers see the child view, not this view.
            MapFilterStateChanged?.Invoke(sender, e);
        }

        private void OnMapLayerSelected(object sender, string e)
        {
            MapLayerSelected?.Invoke(sender, e);
        }
    }
}
