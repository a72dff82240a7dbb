/*
 * Indexes parsed area, line and point styles by draw class and answers lookups for each kind. The
 * constructor builds one dictionary per kind with ToDictionary, so two styles of the same kind
 * with the same DrawClass make it throw ArgumentException. A draw class with no style gets that
 * kind's fallback instance, built once in the constructor with only its subclass defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Evletro.Common.Maps.GIS
{
    public class EvletroGisStyles
    {
        private readonly Dictionary<int, EvletroGisAreaStyle> m_AreaStyles;
        private readonly Dictionary<int, EvletroGisLineStyle> m_LineStyles;
        private readonly Dictionary<int, EvletroGisPointStyle> m_PointStyles;
        private EvletroGisAreaStyle _defaultAreaStyle;
        private EvletroGisLineStyle _defaultLineStyle;
        private EvletroGisPointStyle _defaultPointStyle;

        public IEnumerable<EvletroGisAreaStyle> AreaStyles
        {
            // Returns a live view over the dictionary values, not a copy.
            get { return m_AreaStyles.Values.AsEnumerable(); }
        }

        public IEnumerable<EvletroGisLineStyle> LineStyles
        {
            get { return m_LineStyles.Values.AsEnumerable(); }
        }

        public IEnumerable<EvletroGisPointStyle> PointStyels
        {
            get { return m_PointStyles.Values.AsEnumerable(); }
        }

        public EvletroGisStyles(IEnumerable<EvletroGisAreaStyle> areaStyles, IEnumerable<EvletroGisLineStyle> lineStyles, IEnumerable<EvletroGisPointStyle> pointStyles)
        {
            m_AreaStyles = areaStyles.ToDictionary(arg => arg.DrawClass);
            m_LineStyles = lineStyles.ToDictionary(arg => arg.DrawClass);
            m_PointStyles = pointStyles.ToDictionary(arg => arg.DrawClass);
            _defaultAreaStyle = new EvletroGisAreaStyle();
            _defaultLineStyle = new EvletroGisLineStyle();
            _defaultPointStyle = new EvletroGisPointStyle();
        }

        public EvletroGisAreaStyle AreaStyleForDrawClass(Int32 drawClass)
        {
            // A miss returns the same shared default object every time, so a change one caller
            // makes to it is seen by every later lookup that misses.
            if (m_AreaStyles.ContainsKey(drawClass))
            {
                return m_AreaStyles[drawClass];
            }

            return _defaultAreaStyle;
        }

        public EvletroGisLineStyle LineStyleForDrawClass(Int32 drawClass)
        {
            if (m_LineStyles.ContainsKey(drawClass))
            {
                return m_LineStyles[drawClass];
            }

            return _defaultLineStyle;
        }

        public EvletroGisPointStyle PointStyleForDrawClass(Int32 drawClass)
        {
            if (m_PointStyles.ContainsKey(drawClass))
            {
                return m_PointStyles[drawClass];
            }

            return _defaultPointStyle;
        }
    }
}
