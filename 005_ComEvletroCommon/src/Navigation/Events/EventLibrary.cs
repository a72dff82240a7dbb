/*
 * Keeps the latest navigation event for each pair of source category and concrete event type, and
 * reports how long ago such events arrived. Add overwrites any earlier event with the same source
 * category and type, so one event per pair is held. Each GetAge overload subtracts the stored
 * event's Time from DateTimeHelper.Now and returns Int64.MaxValue when no matching event has been
 * added.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Util.Helpers;

namespace Com.Evletro.Common.Navigation.Events
{
    public class EventLibrary
    {
        /// <summary>
        /// Keyed by SourceType, not by observer instance, so two observers of the same class share
        /// one entry.
        /// </summary>
        private Dictionary<NavigationEventSource, Dictionary<Type, NavigationEventArgs>> _lastEventsByObserver = new Dictionary<NavigationEventSource, Dictionary<Type, NavigationEventArgs>>();

        public void Add(NavigationEventArgs eventArgs)
        {
            if (!_lastEventsByObserver.ContainsKey(eventArgs.SourceType))
            {
                _lastEventsByObserver[eventArgs.SourceType] = new Dictionary<Type, NavigationEventArgs>();
            }

            Type type = eventArgs.GetType();

            _lastEventsByObserver[eventArgs.SourceType][type] = eventArgs;
        }

        /// <summary>
        /// Returns the age of the youngest stored event from that source, whatever its type; e.g.
        /// events 5000 and 200 units old give 200.
        /// </summary>
        public long GetAge(NavigationEventSource observerType)
        {
            if (!_lastEventsByObserver.ContainsKey(observerType))
            {
                return Int64.MaxValue;
            }

            long age = Int64.MaxValue;

            foreach (Type type in _lastEventsByObserver[observerType].Keys)
            {
                if (_lastEventsByObserver[observerType].ContainsKey(type))
                {
                    NavigationEventArgs args = _lastEventsByObserver[observerType][type];

                    long argAge = DateTimeHelper.Now() - args.Time;

                    if (argAge < age)
                    {
                        age = argAge;
                    }
                }
            }

            return age;
        }

        public long GetAge(NavigationEventSource observerType, Type eventType)
        {
            if (!_lastEventsByObserver.ContainsKey(observerType))
            {
                return Int64.MaxValue;
            }

            if ( !_lastEventsByObserver[observerType].ContainsKey(eventType))
            {
                return Int64.MaxValue;
            }

            NavigationEventArgs args = _lastEventsByObserver[observerType][eventType];
            return DateTimeHelper.Now() - args.Time;
        }

        /// <summary>
        /// Looks up by the runtime type of args, so a subclass instance is matched under its own
        /// type, not under its base class.
        /// </summary>
        public long GetAge(NavigationEventSource observerType, NavigationEventArgs args)
        {
            Type eventType = args.GetType();
            return GetAge(observerType, eventType);
        }


    }
}
