/*
 * Plain data holders for drawing styles, filled in from JSON by EvletroGisStyleRequestGenerator
 * and looked up by draw class in EvletroGisStyles. The base class holds the fields that every
 * style kind shares, grouped into small structs. Each subclass constructor sets its default
 * measurement units before parsing runs: area and point styles default to Point units, and line
 * styles default to Meter.
 */
using System;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps.GIS
{
    public class EvletroGisStyle
    {
        /// <summary>
        /// Meter is 0, so any LineWidthValues or FontValues left at its default, including those of
        /// a plain EvletroGisStyle, counts as meters.
        /// </summary>
        public enum WidthUnit : short
        {
            Meter = 0,
            Point = 1,
        }

        public struct ScaleValues
        {
            public Single Min;
            public Single Max;
            public Single MaxText;
            public Single MinText;
            public Single MaxBorder;
            public Single MaxTextBorder;
            public Single MinSignature;
            public Single MaxSignature;
        }

        /// <summary>
        /// Pairs a width with the unit it is measured in; the parser sets Width from JSON and sets
        /// Unit only when a unit string is given.
        /// </summary>
        public struct LineWidthValues
        {
            public Single Width;
            public WidthUnit Unit;
        }

        public struct FontValues
        {
            public Single Size;
            public String Family;
            public String Style;
            public WidthUnit WidthUnit;
        }

        public struct ColorValues
        {
            public EvletroColor Color;
            public EvletroColor Border;
            public EvletroColor Signature;
            public EvletroColor Text;
            public EvletroColor TextBorder;
        }

        public Int32 DrawClass;
        public Int32 ShowUnderground;

        public LineWidthValues LineWidth;
        public LineWidthValues LineWidthBorder;
        public LineWidthValues TextBorderWidth;

        public ScaleValues Scale;

        public ColorValues Color;

        public FontValues Font;

        public string IconName;
        public Point IconSize;

        public string Signature;

        public bool IsIndoor;
        public bool IsPoi;

        public String DrawClassName;
    }

    public class EvletroGisAreaStyle : EvletroGisStyle
    {
        /// <summary>
        /// Area widths default to Point units; the parser replaces the LineWidth and
        /// LineWidthBorder units only when the JSON names one.
        /// </summary>
        public EvletroGisAreaStyle()
        {
            LineWidth.Unit = WidthUnit.Point;
            LineWidthBorder.Unit = WidthUnit.Point;
            TextBorderWidth.Unit = WidthUnit.Point;
            Font.WidthUnit = WidthUnit.Point;
        }

        public EvletroColor ShadowColor;
        public Single ShadowOffsetX;
        public Single ShadowOffsetY;
    }

    public class EvletroGisLineStyle : EvletroGisStyle
    {

        /// <summary>
        /// Line styles measure widths in meters by default, including the dash-on-solid width,
        /// which only line styles have.
        /// </summary>
        public EvletroGisLineStyle()
        {
            LineWidth.Unit = WidthUnit.Meter;
            LineWidthBorder.Unit = WidthUnit.Meter;
            TextBorderWidth.Unit = WidthUnit.Meter;
            DashOnSolid.Unit = WidthUnit.Meter;
            Font.WidthUnit = WidthUnit.Meter;
        }

        public struct DashStyle
        {
            public Single On;
            public Single Off;

        }

        public DashStyle Dash;
        public LineWidthValues DashOnSolid;
        public Boolean IsStreet;
    }

    public class EvletroGisPointStyle : EvletroGisStyle
    {
        public EvletroGisPointStyle()
        {
            LineWidth.Unit = WidthUnit.Point;
            LineWidthBorder.Unit = WidthUnit.Point;
            TextBorderWidth.Unit = WidthUnit.Point;
            Font.WidthUnit = WidthUnit.Point;
        }
    }
}
