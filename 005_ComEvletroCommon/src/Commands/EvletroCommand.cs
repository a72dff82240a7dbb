using System.Collections.Generic;

namespace Com.Evletro.Common.Commands
{
    /// <summary>
    /// A request from a view or view model to its controller: an action plus named values.
    /// </summary>
    public class EvletroCommand
    {
        private readonly Dictionary<object, object> _parameters = new Dictionary<object, object>();

        public EvletroCommandAction CommandAction { get; private set; }

        public EvletroCommand(EvletroCommandAction commandAction)
        {
            CommandAction = commandAction;
        }

        /// <summary>
        /// Setting a parameter again replaces its value.
        /// </summary>
        public void SetParameter(EvletroCommandParameter parameter, object value)
        {
            _parameters[parameter] = value;
        }

        public bool HasParameter(EvletroCommandParameter parameter)
        {
            return _parameters.ContainsKey(parameter);
        }

        /// <summary>
        /// Null when the parameter was not set.
        /// </summary>
        public object GetParameter(EvletroCommandParameter parameter)
        {
            _parameters.TryGetValue(parameter, out object value);
            return value;
        }

        /// <summary>
        /// An action can be a key as well, e.g. SHOW_SNACKBAR for the snackbar's message.
        /// </summary>
        public void SetParameter(EvletroCommandAction parameter, object value)
        {
            _parameters[parameter] = value;
        }

        public bool HasParameter(EvletroCommandAction parameter)
        {
            return _parameters.ContainsKey(parameter);
        }

        public object GetParameter(EvletroCommandAction parameter)
        {
            _parameters.TryGetValue(parameter, out object value);
            return value;
        }
    }
}
