/*
 * Supplies shared state and no-op defaults for map filters: Copy and GetView return null, and
 * SetToDefault does nothing until a subclass overrides them. Subclasses raise
 * MapFilterStateChanged through NotifyMapFilterChanged, which sends the filter's Key with the new
 * state.
 */
using System;
using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Common.Util;
using Xamarin.Forms;
using Com.Evletro.Common.Extensions;
using Xamarin.Forms.Xaml;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Common.Profile;

namespace Evletro.Companion.Maps.Filter
{
    public class MapFilterBaseClass : IMapFilter
    {
        /// <summary>
        /// Empty until set; subclasses build automation ids from it.
        /// </summary>
        public string Key { get; set; } = "";
        public string DefaultValue { get; set; } = Keys.MapFilter_CheckedValue;
        protected string Type { get; set; } = Keys.App;

        public bool ShowIcon { get; set; }

        protected bool _isActive = false;
        protected string _textTitleKey;
        protected string _textSubtitleKey;

        protected string IconName { get; set; } = "";

        public event EventHandler<(String key, bool isActive)> MapFilterStateChanged;

        public void NotifyMapFilterChanged(bool isActive)
        {
            if (MapFilterStateChanged != null)
            {
                // With no subscribers nothing happens. E.g. Key "x" with true sends ("x", true).
                MapFilterStateChanged(this, (Key, isActive));
            }
        }


        public virtual IMapFilter Copy()
        {
            return null;
        }

        public virtual View GetView()
        {
            return null;
        }

        public virtual void SetToDefault()
        {
        }
        
    }
}
