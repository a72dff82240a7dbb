/*
 * Builds the request URL for a map style configuration and turns the JSON reply into an
 * EvletroGisStyles set. The reply holds three objects, areaStyles, pointStyles and lineStyles, and
 * each maps a draw class number, written as the property name, to that class's style settings.
 * Each kind has its own parser, and all three first call ParseGisStyle for the shared fields
 * before reading their own extras.
 */
using System;
using UriBuilder = System.UriBuilder;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps.GIS
{
    public class EvletroGisStyleRequestGenerator
    {
        public String BaseUrl { get; private set; }

        /// <summary>
        /// Both query values are sent as given; setting either field to null drops its parameter
        /// from the URL.
        /// </summary>
        public String Purpose = "Wms.Wfs.MapApplet";
        public String Request = "mapconfig";

        public EvletroGisStyleRequestGenerator(String baseURL)
        {
            BaseUrl = baseURL;
        }

        /// <summary>
        /// Each parameter is appended with a trailing ampersand; with the default fields the query
        /// gains request=mapconfig&amp; and then purpose=Wms.Wfs.MapApplet&amp;.
        /// </summary>
        public String GetURL()
        {
            UriBuilder builder = new UriBuilder(BaseUrl);

            if (Request != null)
                builder.Query += "request=" + Request + "&";

            if (Purpose != null)
                builder.Query += "purpose=" + Purpose + "&";

            return builder.Uri.ToString();
        }

        public EvletroGisStyles ParseJson(String jsonString)
        {
            // Each section must be present as a JSON object, because the as cast turns a missing
            // or non-object section into null, and the section parser then enumerates it with
            // foreach.
            var root = JObject.Parse(jsonString);

            var areaStyles = EvletroGisStyleRequestGenerator.ParseAreaStyles(root["areaStyles"] as JObject);
            var pointStyles = EvletroGisStyleRequestGenerator.ParsePointStyles(root["pointStyles"] as JObject);
            var lineStyles = EvletroGisStyleRequestGenerator.ParseLineStyles(root["lineStyles"] as JObject);

            return new EvletroGisStyles(areaStyles, lineStyles, pointStyles);
        }

        /// <summary>
        /// Builds one style per property: the key becomes DrawClass, and the value supplies the
        /// shared fields and then the shadow settings.
        /// </summary>
        public static List<EvletroGisAreaStyle> ParseAreaStyles(JObject token)
        {
            List<EvletroGisAreaStyle> areaStyles = new List<EvletroGisAreaStyle>();
            foreach (var child in token)
            {
                var areaStyle = new EvletroGisAreaStyle();
                EvletroGisStyleRequestGenerator.ParseGisStyle(areaStyle, child.Value, child.Key);

                areaStyle.ShadowColor = new EvletroColor(JObjectHelper.ParseString(child.Value, "shadowColor", "#00000000"));

                var shadowOffset = child.Value["shadowOffset"] as JArray;

                // shadowOffset is read as [x, y]; an array with fewer than two entries throws, and
                // without the array both offsets stay 0.
                if (shadowOffset != null)
                {
                    areaStyle.ShadowOffsetX = (float)shadowOffset[0];
                    areaStyle.ShadowOffsetY = (float)shadowOffset[1];
                }

                areaStyles.Add(areaStyle);
            }
            return areaStyles;
        }


        public static List<EvletroGisLineStyle> ParseLineStyles(JObject token)
        {
            List<EvletroGisLineStyle> lineStyles = new List<EvletroGisLineStyle>();
            foreach (var child in token)
            {
                var lineStyle = new EvletroGisLineStyle();
                EvletroGisStyleRequestGenerator.ParseGisStyle(lineStyle, child.Value, child.Key);

                var dash = child.Value["dash"] as JArray;

                // dash is read as [on, off] in the same way; without it both lengths stay 0.
                if (dash != null)
                {
                    lineStyle.Dash.On = (float)dash[0];
                    lineStyle.Dash.Off = (float)dash[1];
                }

                lineStyle.DashOnSolid.Width = JObjectHelper.ParseFloat(child.Value, "dashOnSolid", 0f);

                // This reads from the child entry, so each style may give its own unit.
                var unitStr = JObjectHelper.ParseString(child.Value, "lineWidthBorderUnit", null);
                if (unitStr != null)
                {
                    // Together with ParseGisStyle, this one key sets both LineWidthBorder.Unit and
                    // DashOnSolid.Unit, so the two always follow the same JSON value.
                    lineStyle.DashOnSolid.Unit = "m".Equals(unitStr) ? EvletroGisStyle.WidthUnit.Meter : EvletroGisStyle.WidthUnit.Point;
                }

                lineStyle.IsStreet = JObjectHelper.ParseBool(child.Value, "isStreet", false);
                lineStyles.Add(lineStyle);
            }
            return lineStyles;
        }

        public static List<EvletroGisPointStyle> ParsePointStyles(JObject token)
        {
            List<EvletroGisPointStyle> pointStyles = new List<EvletroGisPointStyle>();
            foreach (var child in token)
            {
                var pointStyle = new EvletroGisPointStyle();
                EvletroGisStyleRequestGenerator.ParseGisStyle(pointStyle, child.Value, child.Key);
                pointStyles.Add(pointStyle);
            }
            return pointStyles;
        }

        /// <summary>
        /// Fills the fields common to all style kinds. drawClass is the JSON property name and must
        /// parse as an Int32, so a key such as "a" throws FormatException.
        /// </summary>
        public static void ParseGisStyle(EvletroGisStyle s, JToken token, String drawClass)
        {
            s.DrawClass = Int32.Parse(drawClass);

            s.DrawClassName = JObjectHelper.ParseString(token, "drawClassName", null);

            s.ShowUnderground = JObjectHelper.ParseInt(token, "showUnderground", 0);

            s.LineWidth.Width = JObjectHelper.ParseFloat(token, "lineWidth", 0f);

            var unitStr = JObjectHelper.ParseString(token, "lineWidthUnit", null);
            if (unitStr != null)
            {
                // Only the exact string "m" selects Meter. Any other unit string, such as "pt" or
                // "M", selects Point, and an absent key keeps the unit the subclass constructor
                // chose.
                s.LineWidth.Unit = "m".Equals(unitStr) ? EvletroGisStyle.WidthUnit.Meter : EvletroGisStyle.WidthUnit.Point;
            }

            s.LineWidthBorder.Width = JObjectHelper.ParseFloat(token, "lineWidthBorder", 0f);

            unitStr = JObjectHelper.ParseString(token, "lineWidthBorderUnit", null);
            if (unitStr != null)
            {
                s.LineWidthBorder.Unit = "m".Equals(unitStr) ? EvletroGisStyle.WidthUnit.Meter : EvletroGisStyle.WidthUnit.Point;
            }

            s.TextBorderWidth.Width = JObjectHelper.ParseFloat(token, "textBorderWidth", 0f);

            // Icon name and size come from a nested icon object; without it, IconName stays null
            // and IconSize keeps its default.
            if (token["icon"] != null)
            {
                var icon = token["icon"];
                var name = JObjectHelper.ParseString(icon, "url", null);

                s.IconName = name;
                s.IconSize = JObjectHelper.ParsePoint(icon, "size");
            }

            s.Signature = JObjectHelper.ParseString(token, "signature", null);

            s.IsIndoor = JObjectHelper.ParseBool(token, "isIndoor", false);
            s.IsPoi = JObjectHelper.ParseBool(token, "isPoi", false);

            s.Color = new EvletroGisStyle.ColorValues
            {
                Border = new EvletroColor(JObjectHelper.ParseString(token, "borderColor", "#00000000")),
                Signature = new EvletroColor(JObjectHelper.ParseString(token, "signatureColor", "#00000000")),
                TextBorder = new EvletroColor(JObjectHelper.ParseString(token, "textBorderColor", "#00000000")),
                Color = new EvletroColor(JObjectHelper.ParseString(token, "color", "#00000000")),
                Text = new EvletroColor(JObjectHelper.ParseString(token, "textColor", "#00000000"))
            };

            s.Font = new EvletroGisStyle.FontValues
            {
                Family = JObjectHelper.ParseString(token, "fontFamily", null),
                Size = JObjectHelper.ParseFloat(token, "fontSize", 0f),
                Style = JObjectHelper.ParseString(token, "fontStyle", null)
            };

            s.Scale = new EvletroGisStyle.ScaleValues
            {
                Max = JObjectHelper.ParseFloat(token, "maxScale", 0f),
                MaxBorder = JObjectHelper.ParseFloat(token, "maxScaleBorder", 0f),
                MaxText = JObjectHelper.ParseFloat(token, "maxScaleText", 0f),
                MaxTextBorder = JObjectHelper.ParseFloat(token, "maxScaleTextBorder", 0f),
                Min = JObjectHelper.ParseFloat(token, "minScale", 0f),
                MinText = JObjectHelper.ParseFloat(token, "minScaleText", 0f),
                MinSignature = JObjectHelper.ParseFloat(token, "minScaleSignature", 0f),
                MaxSignature = JObjectHelper.ParseFloat(token, "maxScaleSignature", 0f)
            };
        }
    }
}
