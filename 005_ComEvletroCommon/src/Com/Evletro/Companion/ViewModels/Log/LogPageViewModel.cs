/*
 * Exposes the logger's file log level as a selectable list position and exposes the current log
 * text for a log page. The constructor builds a name-to-level table from the level enum and finds
 * where EvletroLogger.LogLevelFile sits in it. Setting LogLevelIndex maps the position back
 * through the same table and writes the result to the logger.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.ViewModels;

namespace Com.Evletro.Companion.ViewModels.Log
{
    public class LogPageViewModel : ViewModel
    {
        /// <summary>
        /// Filled in enum order, and the order of its Values is the position space walked by both
        /// the constructor and GetLogLevelByIndex.
        /// </summary>
        private Dictionary<string, EvletroLogger.EvletroLogLevel> _nameToLogLevel;
        private int _logLevelIndex;

        public LogPageViewModel()
        {
            _nameToLogLevel = new Dictionary<string, EvletroLogger.EvletroLogLevel>();
            var logLevelNames = new List<string>();
            logLevelNames.AddRange(Enum.GetNames(typeof(EvletroLogger.EvletroLogLevel)));

            var index = 0;
            // Enum.GetNames and Enum.GetValues return entries in the same order, so
            // logLevelNames[index] is the name of the current value.
            foreach (EvletroLogger.EvletroLogLevel evletroLogLevel in Enum.GetValues(typeof(EvletroLogger.EvletroLogLevel)))
            {
                _nameToLogLevel.AddOrReplace(logLevelNames[index], evletroLogLevel);
                index++;
            }

            index = 0;
            // If no entry equals LogLevelFile, _logLevelIndex keeps its default of 0.
            foreach (EvletroLogger.EvletroLogLevel evletroLogLevelToFind in _nameToLogLevel.Values)
            {
                if (evletroLogLevelToFind.Equals(EvletroLogger.LogLevelFile))
                {
                    _logLevelIndex = index;
                    break;
                }

                index++;
            }
        }

        public int LogLevelIndex
        {
            get => _logLevelIndex;
            set
            {
                _logLevelIndex = value;
                var newLogLevel = GetLogLevelByIndex(_logLevelIndex);
                EvletroLogger.LogLevelFile = newLogLevel;
                // Only a switch to LOG_LEVEL_NONE tells bindings that LogText changed, and no
                // change is raised for LogLevelIndex itself.
                if (newLogLevel == EvletroLogger.EvletroLogLevel.LOG_LEVEL_NONE)
                {
                    OnPropertyChanged(nameof(LogText));
                }
            }
        }

        public List<string> LogLevels
        {
            get
            {
                var logLevelNames = new List<string>();
                logLevelNames.AddRange(Enum.GetNames(typeof(EvletroLogger.EvletroLogLevel)));
                return logLevelNames;
            }
        }

        public string LogText => EvletroLogger.GetLog();


        /// <summary>
        /// Returns the value at the given position in _nameToLogLevel.Values. A negative or
        /// too-large index, for example 9 with four entries, matches nothing and falls through to
        /// LOG_LEVEL_NONE.
        /// </summary>
        private EvletroLogger.EvletroLogLevel GetLogLevelByIndex(int index)
        {
            var loopIndex = 0;
            foreach (var logLevel in _nameToLogLevel.Values)
            {
                if (loopIndex == index)
                {
                    return logLevel;
                }

                loopIndex++;
            }

            return EvletroLogger.EvletroLogLevel.LOG_LEVEL_NONE;
        }
    }
}
