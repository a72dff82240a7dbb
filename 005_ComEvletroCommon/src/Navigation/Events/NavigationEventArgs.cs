/*
 * Base for navigation events: it records which observer raised the event, maps that observer's
 * runtime class to a NavigationEventSource category, and stamps the creation time from
 * DateTimeHelper.Now. EventLibrary groups events and measures their age using these two values.
 */
using System;
using Com.Evletro.Common.Navigation.Observer;
using Com.Evletro.Common.Util.Helpers;

namespace Com.Evletro.Common.Navigation.Events
{
    /// <summary>
    /// Base class for EventArgs that will be passed on through NavigationObserver.OnNavigationEvent
    /// </summary>
    /// 
    public class NavigationEventArgs : EventArgs
    {
        private NavigationObserver _source;

        public NavigationObserver Source
        {
            get { return _source; }
            // Setting Source recomputes SourceType, whose setter is private and is only assigned
            // here.
            set
            {
                _source = value;

                if ( _source == null )
                {
                    SourceType = NavigationEventSource.Unknown;
                }
                else
                {
                    Type t = _source.GetType();

                    // Default for any class not matched below; the comparisons use the exact
                    // runtime type, so a subclass of LocationObserver, for example, stays Unknown.
                    SourceType = NavigationEventSource.Unknown;

                    if (t == typeof(LocationObserver))
                    {
                        SourceType = NavigationEventSource.LocationObserver;
                    }
                    else if (t == typeof(DynamicRealtimeObserver))
                    {
                        SourceType = NavigationEventSource.RealtimeObserver;
                    }
                    else if (t == typeof(TimeObserver))
                    {
                        SourceType = NavigationEventSource.TimeObserver;
                    }
                    else if (t == TrackingObserver.InstanceType)
                    {
                        // Tracking observers are matched against the configured
                        // TrackingObserver.InstanceType rather than a fixed class.
                        SourceType = NavigationEventSource.TrackingObserver;
                    }
                    else if (t == typeof(UserInputObserver))
                    {
                        SourceType = NavigationEventSource.UserInputObserver;
                    }
                }
            }
        }

        public NavigationEventSource SourceType { get; private set; }
        /// <summary>
        /// Publicly settable, so a sender can overwrite the creation stamp; EventLibrary measures
        /// age from this value.
        /// </summary>
        public long Time { get; set; }

        public NavigationEventArgs(NavigationObserver source)
        {
            // Assigned through the property, not the field, so that SourceType is filled in as
            // well.
            Source = source;
            Time   = DateTimeHelper.Now();
        }

        public override string ToString()
        {
            return SourceType.ToString()+" -> "+GetType().Name;
        }
    }
}
