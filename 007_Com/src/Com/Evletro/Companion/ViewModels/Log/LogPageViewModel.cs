using Com.Evletro.Common.ViewModels;
using Com.Evletro.Common.Util;
using System.Collections.Generic;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Companion.ViewModels.Log
{
    /// <summary>
    /// This class provides the view model for the LogPage
    /// </summary>
    public class LogPageViewModel : ViewModel
    {
        /// <summary>
        /// The log levels. Key: Name of Level, Value: Actual log level
        /// </summary>
        private Dictionary<string, EvletroLogger.EvletroLogLevel> _nameToLogLevel;

        /// <summary>
        /// The current log level index.
        /// </summary>
        private int _logLevelIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogPageViewModel"/> class.
        /// </summary>
        public LogPageViewModel()
        {
            // Enum.GetNames and Enum.GetValues list the members in the same order, sorted by
            // value, so names[i] pairs with the i-th value.
            _nameToLogLevel = new Dictionary<string, EvletroLogger.EvletroLogLevel>();
            List<string> names = new List<string>();
            names.AddRange(System.Enum.GetNames(typeof(EvletroLogger.EvletroLogLevel)));
            var i = 0;
            foreach (var level in System.Enum.GetValues(typeof(EvletroLogger.EvletroLogLevel)))
            {
                _nameToLogLevel.AddOrReplace(names[i], (EvletroLogger.EvletroLogLevel)level);
                i++;
            }
            i = 0;
            // The position found here must match the order of LogLevels, because the picker index
            // points into that list. If LogLevelFile matches no level, the index stays 0.
            foreach (var level in _nameToLogLevel.Values)
            {
                if (level.Equals(EvletroLogger.LogLevelFile))
                {
                    _logLevelIndex = i;
                    break;
                }
                i++;
            }
        }

        /// <summary>
        /// Gets or sets the index of the log level.
        /// </summary>
        /// <value>
        /// The index of the log level.
        /// </value>
        public int LogLevelIndex
        {
            get
            {
                return _logLevelIndex;
            }
            set
            {
                // The picker reports -1 when nothing is selected. That index, and any out-of-range
                // one, maps to None, and None then becomes the file log level.
                _logLevelIndex = value;
                EvletroLogger.EvletroLogLevel logLevel = GetLogLevelByIndex(_logLevelIndex);
                EvletroLogger.LogLevelFile = logLevel;
                // LogText is re-read only when logging is switched to None. Other levels leave the
                // shown text as it is.
                if (logLevel == EvletroLogger.EvletroLogLevel.LOG_LEVEL_NONE)
                {
                    OnPropertyChanged("LogText");
                }
            }
        }

        /// <summary>
        /// Gets the log levels.
        /// </summary>
        /// <value>
        /// The log levels.
        /// </value>
        public List<string> LogLevels
        {
            get
            {
                // A new list is built on each read, in GetNames order, so picker index i names the
                // same level that GetLogLevelByIndex(i) returns.
                List<string> names = new List<string>();
                names.AddRange(System.Enum.GetNames(typeof(EvletroLogger.EvletroLogLevel)));
                return names;
            }
        }

        /// <summary>
        /// Gets the log text.
        /// </summary>
        /// <value>
        /// The log text.
        /// </value>
        public string LogText
        {
            get
            {
                return EvletroLogger.GetLog();
            }
        }

        /// <summary>
        /// Gets the current log level.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The current log level</returns>
        private EvletroLogger.EvletroLogLevel GetLogLevelByIndex(int index)
        {
            // Walks Values in enumeration order. For example, index 2 returns the third value
            // added in the constructor.
            var i = 0;
            foreach (var logLevel in _nameToLogLevel.Values)
            {
                if (i == index)
                {
                    return logLevel;
                }
                i++;
            }
            return EvletroLogger.EvletroLogLevel.LOG_LEVEL_NONE;
        }
    }
}
