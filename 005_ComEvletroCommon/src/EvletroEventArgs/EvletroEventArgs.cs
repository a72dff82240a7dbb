using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.EvletroEventArgs
{
    /// <summary>
    /// Event arguments naming what a view asks its page to do (EventArgsAction, one of
    /// EvletroEventArgsAction) with the values that go with it, keyed by name.
    /// </summary>
    public class EvletroEventArgs : EventArgs
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public string EventArgsAction { get; private set; }

        public EvletroEventArgs(string eventArgsAction)
        {
            EventArgsAction = eventArgsAction;
        }

        /// <summary>
        /// Sets or replaces the value stored under the key.
        /// </summary>
        public void SetParameter(string key, object value)
        {
            _parameters[key] = value;
        }

        public bool HasParameter(string key)
        {
            return key != null && _parameters.ContainsKey(key);
        }

        /// <summary>
        /// The value stored under the key, or null.
        /// </summary>
        public object GetParameter(string key)
        {
            if (key == null)
            {
                return null;
            }
            _parameters.TryGetValue(key, out object value);
            return value;
        }
    }
}
