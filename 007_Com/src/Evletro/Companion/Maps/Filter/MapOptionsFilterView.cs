/*
 * A vertical list built from every filter group in AppConfig's filter list. When any group reports
 * a change, the whole list is rebuilt and MapFilterStateChanged is raised with that group's key.
 */
using System;
using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Evletro.Companion.Maps.Filter
{
    internal class MapOptionsFilterView : StackLayout
    {
        public static Type TEMPLATE_TYPE = typeof(MapOptionsFilterView);

        public event EventHandler<string> MapFilterStateChanged;

        /// <summary>
        /// Creates the type held in TEMPLATE_TYPE, so setting it to a subclass changes what is
        /// created. The type needs a parameterless constructor.
        /// </summary>
        public static MapOptionsFilterView CreateInstance()
        {
            return (MapOptionsFilterView) Activator.CreateInstance(TEMPLATE_TYPE);
        }
        
        public MapOptionsFilterView()
        {
            InitLayout();
            InitContent();
        }

        protected virtual void InitLayout()
        {
        }

        protected virtual void InitContent()
        {
            
            Children.Clear();
            foreach (var mapFilterGroup in AppConfig.Instance.Map_FilterList)
            {
                Children.Add(mapFilterGroup.GetView());
                // On each rebuild the group's ResetListener runs before this view subscribes its
                // handler.
                mapFilterGroup.ResetListener();
                mapFilterGroup.MapFilterStateChanged += OnMapFilterStateChanged;
            }
        }

        private void OnMapFilterStateChanged(object sender, string e)
        {
            NotifyMapFilterChanged(e);
        }

        public void NotifyMapFilterChanged(string key)
        {
            // The children are rebuilt before listeners are told, so handlers already see the new
            // views.
            InitContent();
            MapFilterStateChanged?.Invoke(this, key);
        }
    }
}
