/*
 * Turns a streamed line answer into Line objects. Element starts reset the per-line or per-block
 * state, and element ends copy child texts into _values; the end of m or seq/p then turns those
 * values into line data or a stop. A line's stops and route share one LineStopSequence, which is
 * attached when the line closes; the finished line is then added to the caller's list and passed
 * to the listener.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.GeoObject
{
    /// <summary>
    /// Streamed parser of line answers: each /efa/lines/line is one line (one direction) with its
    /// line block (m), and, for geometry answers, its stops (seq/p, with times in st) and route
    /// (pt) as the line's LineStopSequence. Every line goes into the given list and to the
    /// listener.
    /// </summary>
    public class LinesResponseHandler : AbstractEFAResponseHandler
    {
        private const string LINE_PATH = "/efa/lines/line";
        private const string LINE_BLOCK_PATH = LINE_PATH + "/m";
        private const string STOP_PATH = LINE_PATH + "/seq/p";

        /// <summary>
        /// The caller's list is filled in place and never cleared here, so each owning request
        /// empties it in OnParsingStarting.
        /// </summary>
        private readonly List<Line> _lines;
        /// <summary>
        /// Holds the child texts of the current m or seq/p element, keyed by their path below it.
        /// It is emptied at each such start so one stop's values never carry into the next.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private Line _currentLine;
        private LineStopSequence _currentSequence;

        public override string Name
        {
            get { return "LinesResponseHandler"; }
        }

        public LinesResponseHandler(List<Line> lines)
        {
            _lines = lines;
        }

        protected override void StartElement(string localName, string name)
        {
            base.StartElement(localName, name);
            // base.StartElement has already extended _currentPath, so this compares the opening
            // element's own path.
            if (_currentPath.Equals(LINE_PATH))
            {
                _currentLine = new Line();
                // Because the sequence is reset here, a line with no stops and no route keeps a
                // null LineStopSequence.
                _currentSequence = null;
            }
            else if (_currentPath.Equals(LINE_BLOCK_PATH) || _currentPath.Equals(STOP_PATH))
            {
                _values.Clear();
            }
        }

        protected override void EndElement(string localName, string qName)
        {
            // These checks run before base.EndElement, so _currentPath still names the closing
            // element.
            try
            {
                if (_currentPath.Equals("/efa/now"))
                {
                    EfaXmlValues.SaveServerTime(_innerText);
                }
                else if (_currentPath.Equals(LINE_BLOCK_PATH))
                {
                    EfaXmlValues.FillLine(_currentLine, _values);
                }
                else if (_currentPath.Equals(STOP_PATH))
                {
                    Sequence().AddStop(EfaXmlValues.ToOdv(_values));
                }
                else if (_currentPath.Equals(LINE_PATH + "/pt"))
                {
                    Route route = new Route();
                    Route.ParseRoute(route, _innerText ?? "", 1);
                    Sequence().AddRoute(route);
                }
                else if (_currentPath.Equals(LINE_PATH))
                {
                    _currentLine.LineStopSequence = _currentSequence;
                    _lines.Add(_currentLine);
                    Listener?.OnNewObjectParsed(this, _currentLine);
                    _currentLine = null;
                }
                else if (_currentPath.StartsWith(LINE_BLOCK_PATH + "/"))
                {
                    _values[_currentPath.Substring(LINE_BLOCK_PATH.Length + 1)] = _innerText;
                }
                else if (_currentPath.StartsWith(STOP_PATH + "/"))
                {
                    _values[_currentPath.Substring(STOP_PATH.Length + 1)] = _innerText;
                }
            }
            catch (Exception e)
            {
                // A bad value costs only its own element; parsing goes on.
                EvletroLogger.e("xPath=" + _currentPath + " innertext=" + _innerText);
                EvletroLogger.e(e);
            }
            // This runs even after a caught exception, so the path stays in step with the
            // document.
            base.EndElement(localName, qName);
        }

        private LineStopSequence Sequence()
        {
            if (_currentSequence == null)
            {
                _currentSequence = new LineStopSequence();
            }
            return _currentSequence;
        }
    }
}
