/*
 * A map-filter switch that shows its dependent filters in a block below it. The block is enabled
 * when the switch is on, and disabled and dimmed when it is off. State changes from the dependents
 * are passed on through NotifyMapFilterChanged. SetToDefault resets the switch and then each
 * dependent. A copy shares the same dependent list and subscribes to it for itself.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Companion.Maps.Filter;
using Xamarin.Forms;
using System;
using Com.Evletro.Common.Maps;
using Com.Evletro.Common.Views;
using Xamarin.Forms.Shapes;

namespace Evletro.Companion.Maps.Filter
{
    public class MapFilterSwitchPlus : MapFilterSwitch
    {
        private View _baseSwitch;
        private List<IMapFilter> _dependentSettings;
        private StackLayout _wrapper = new StackLayout();
        private StackLayout _extension = new StackLayout();

        public MapFilterSwitchPlus(string key, List<IMapFilter> dependentSettings) : base(key)
        {
            _dependentSettings = dependentSettings;
            SwitchSet += OnSwitchSet;
            foreach (IMapFilter filter in _dependentSettings)
            {
                // Removing before adding means this instance ends up with exactly one subscription
                // per dependent. Each instance, copies included, adds its own handler.
                filter.MapFilterStateChanged -= OnMapFilterStateChanged;
                filter.MapFilterStateChanged += OnMapFilterStateChanged;
            }
        }
        
        public MapFilterSwitchPlus(string key, List<IMapFilter> dependentSettings, bool defaultValue) : base(key, defaultValue)
        {
            _dependentSettings = dependentSettings;
            SwitchSet += OnSwitchSet;
            foreach (IMapFilter filter in _dependentSettings)
            {
                filter.MapFilterStateChanged -= OnMapFilterStateChanged;
                filter.MapFilterStateChanged += OnMapFilterStateChanged;
            }
        }
        
        private MapFilterSwitchPlus(MapFilterSwitchPlus inputMapFilterSwitch) : base(inputMapFilterSwitch)
        {
            // The field takes the same list reference, so dependents added to or removed from one
            // list show in both instances.
            _dependentSettings = inputMapFilterSwitch._dependentSettings;
            SwitchSet += OnSwitchSet;
            foreach (IMapFilter filter in _dependentSettings)
            {
                filter.MapFilterStateChanged -= OnMapFilterStateChanged;
                filter.MapFilterStateChanged += OnMapFilterStateChanged;
            }
        }

        /// <summary>
        /// The same wrapper and extension layouts are reused and cleared first, so calling GetView
        /// again rebuilds them instead of adding duplicates. With two dependents, the extension
        /// holds line, view, line, view.
        /// </summary>
        public override View GetView()
        {
            _baseSwitch = base.GetView();

            _wrapper.Children.Clear();
            _extension.Children.Clear();
            
            _wrapper.Children.Add(_baseSwitch);
            foreach (var filter in _dependentSettings)
            {
                _extension.Children.Add(CreateBoxView());
                var view = filter.GetView();
                view.Margin = EvletroThickness.Thickness(0, 5, 0, 5);
                _extension.Children.Add(view);
            }
            
            _wrapper.Children.Add(_extension);
            // This applies the current switch state to the new view, so it does not start out
            // enabled while the switch is off.
            setIsEnabled(_isActive);
            return _wrapper;
        }

        private BoxView CreateBoxView()
        {
           return new BoxView
            {
                HeightRequest = 1,
                Color = Color.Gray,
                Opacity = 0.2
            };
        }

        public override void SetToDefault()
        {
            base.SetToDefault();

            foreach (IMapFilter filter in _dependentSettings)
            {
                filter.SetToDefault();
            }
        }
        
        protected void OnMapFilterStateChanged(object sender, ValueTuple<string, bool> valuePair)
        {
            // Only the bool is passed on. The dependent's key string is dropped.
            NotifyMapFilterChanged(valuePair.Item2);
        }

        private void OnSwitchSet(object sender, bool isEnabled)
        {
            setIsEnabled(isEnabled);
        }

        /// <summary>
        /// The base switch sits outside _extension, so it stays usable while the dependents are
        /// disabled at 0.6 opacity.
        /// </summary>
        public void setIsEnabled(bool isEnabled)
        {
            if (isEnabled)
            {
                this._extension.IsEnabled = true;
                this._extension.Opacity = 1.0;
            }
            else
            {
                this._extension.IsEnabled = false;
                this._extension.Opacity = 0.6;
            }
        }

        public override IMapFilter Copy()
        {
            return new MapFilterSwitchPlus(this);
        }
    }
}
