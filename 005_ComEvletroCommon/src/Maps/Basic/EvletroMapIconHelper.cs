/*
 * Picks the name of a map icon for a stop, line, trip leg or mode-sharing location. It builds
 * candidate names in a fixed order of preference and returns the first one that
 * imageUtils.IconExists confirms, or null when none exists. For an Odv it first tries stop icons
 * keyed by the major means of transport. Otherwise it falls back to a chain that, for mode
 * sharers, picks station or free-floating variants by station subtype and vehicle count. Trip legs
 * resolve through the line path, which can put a mode-sharer name taken from a foreign key ahead
 * of the line's own candidates.
 */
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Efa.Content;
using SkiaSharp;

namespace Com.Evletro.Common.Maps.Basic
{
    public class EvletroMapIconHelper : IEvletroMapIconHelper
    {
        /// <summary>
        /// A shared instance that can be replaced, for example with a subclass, because the
        /// property is settable.
        /// </summary>
        public static IEvletroMapIconHelper DefaultImpl { get; set; } = new EvletroMapIconHelper();

        public virtual string IconNameForOdv(Odv odv, IImageHelperUtils imageUtils)
        {
            // A stop icon keyed by the major means of transport wins over any Odv-specific icon,
            // and the "map_stop_" form is checked before the plain "stop_" form.
            if (imageUtils.IconExists("map_stop_"+odv.MajorMot))
            {
                return "map_stop_" + odv.MajorMot;
            }
            if (imageUtils.IconExists("stop_" + odv.MajorMot))
            {
                return "stop_" + odv.MajorMot;
            }
            return MapPrefixedIconName(odv, imageUtils);
        }

        public virtual string IconNameForPartialTrip(PartialTrip partialTrip, IImageHelperUtils imageUtils)
        {
            // The origin's foreign key is preferred. The destination's key is used only when the
            // origin is null or has an empty key, and the key stays empty when neither has one.
            var key = string.Empty;
            if(partialTrip.Origin != null && !string.IsNullOrEmpty(partialTrip.Origin.ForeignKey))
            {
                key = partialTrip.Origin.ForeignKey;
            }
            else if(partialTrip.Destination != null && !string.IsNullOrEmpty(partialTrip.Destination.ForeignKey))
            {
                key = partialTrip.Destination.ForeignKey;
            }
            return IconNameForLine(partialTrip.Line, imageUtils, key);
        }

        public virtual string IconNameForLine(Line line, IImageHelperUtils imageUtils, string foreignKey = "")
        {
            // A map stop icon for the line's means of transport takes precedence over every
            // number-based line image.
            if (imageUtils.IconExists("map_stop_" + line.MotTypeOrCode))
            {
                return "map_stop_" + line.MotTypeOrCode;
            }
            var possibleNames = ImageHelper.GetPossibleLineImageNames(line.Number, line.Net, line.MotType, line.Branch);
            // For bike or car legs whose key contains a colon, the second colon-separated segment
            // names a mode-sharer icon that is tried before all others; for example "a:b:c" yields
            // "modesharer_b".
            if(!string.IsNullOrEmpty(foreignKey) && foreignKey.Contains(':') && (line.MotTypeOrCode == MeansOfTransport.BIKE || line.MotTypeOrCode == MeansOfTransport.CAR))
            {
                possibleNames.Insert(0,"modesharer_" + foreignKey.Split(':').ElementAt(1));
            }
            // Each candidate is tried with the "map_" prefix first and then bare; the first
            // existing one is returned, otherwise the result is null.
            foreach (var possibleName in possibleNames)
            {
                var imgName = MapPrefixedIconName(possibleName, imageUtils);
                if (imgName != null)
                {
                    return imgName;
                }
            }
            return null;
        }

        protected static string MapPrefixedIconName(string iconName, IImageHelperUtils imageUtils)
        {
            // For "bus" this checks "map_bus" and then "bus", and returns null if neither exists.
            foreach (var possName in new string[] { "map_" + iconName, iconName })
            {
                if (imageUtils.IconExists(possName))
                {
                    return possName;
                }
            }

            return null;
        }

        private static string MapPrefixedIconName(Odv odv, IImageHelperUtils imageUtils)
        {
            // Only mode sharers get station or free-floater variants; every other Odv goes
            // straight to the prefixed IconName lookup.
            if (odv.IsModeSharer())
            {
                var _withoutMap = "map_" + odv.IconName;

                if (odv.CoordInfoDetail?.Type == "STATION")
                {
                    // Subtype-specific names are tried first: the empty or full variant chosen by
                    // vehicle count, then the plain subtype station icon.
                    if (!string.IsNullOrEmpty(odv.CoordInfoDetail.Station?.StationSubType))
                    {
                        // When Vehicles is null this comparison is false, so the full variant is
                        // tried instead of the empty one.
                        if (odv.CoordInfoDetail?.Station?.Vehicles?.Count == 0)
                        {
                            if (imageUtils.IconExists(_withoutMap + "_" + odv.CoordInfoDetail.Station.StationSubType.ToLower() + "_station_empty"))
                            {
                                return _withoutMap + "_" + odv.CoordInfoDetail.Station.StationSubType.ToLower() + "_station_empty";
                            }
                        }
                        else if (imageUtils.IconExists(_withoutMap + "_" + odv.CoordInfoDetail.Station.StationSubType.ToLower() + "_station_full"))
                        {
                            return _withoutMap + "_" + odv.CoordInfoDetail.Station.StationSubType.ToLower() + "_station_full";
                        }

                        if (imageUtils.IconExists(_withoutMap + "_" + odv.CoordInfoDetail.Station.StationSubType.ToLower() + "_station"))
                        {
                            return _withoutMap + "_" + odv.CoordInfoDetail.Station.StationSubType.ToLower() + "_station";
                        }
                    }

                    // Without a subtype match, the same empty, full and plain order is repeated
                    // without the subtype segment, followed by a default icon named by the
                    // lowercased station type.
                    if (odv.CoordInfoDetail?.Station?.Vehicles?.Count == 0)
                    {
                        if (imageUtils.IconExists(_withoutMap + "_station_empty"))
                        {
                            return _withoutMap + "_station_empty";
                        }
                    }
                    else if (imageUtils.IconExists(_withoutMap + "_station_full"))
                    {
                        return _withoutMap + "_station_full";
                    }

                    if (imageUtils.IconExists(_withoutMap + "_station"))
                    {
                        return _withoutMap + "_station";
                    }

                    if (imageUtils.IconExists("modesharer_default_" + odv.CoordInfoDetail?.Station?.StationType?.ToLower() + "_station"))
                    {
                        return "modesharer_default_" + odv.CoordInfoDetail?.Station?.StationType?.ToLower() + "_station";
                    }
                }
                else if (odv.CoordInfoDetail?.Type == "FREEFLOATER")
                {
                    // Free-floating vehicles try the Odv's own free-floater icon first, then a
                    // default named by the lowercased vehicle type.
                    if (imageUtils.IconExists(_withoutMap + "_freefloater"))
                        return _withoutMap + "_freefloater";
                    if (imageUtils.IconExists("modesharer_default_" + odv.CoordInfoDetail?.Vehicle?.VehicleType.ToLower() + "_freefloater"))
                        return "modesharer_default_" + odv.CoordInfoDetail?.Vehicle?.VehicleType.ToLower() + "_freefloater";
                }
                // When no variant exists, the lookup falls back to the Odv's IconName with and
                // without the map prefix.
                return MapPrefixedIconName(odv.IconName, imageUtils);
            }
            return MapPrefixedIconName(odv.IconName, imageUtils);
        }

        public virtual Size SizeForIcon(string iconName)
        {
            // The base implementation reports no size; subclasses can override this virtual
            // method.
            return Size.Empty;
        }

        public SKImage ImageForFileName(string fileName, IImageHelperUtils imageUtils)
        {
            // A null name, such as the null returned when no icon exists, yields no image and is
            // not passed on to the loader.
            if (fileName == null)
            {
                return null;
            }

            return ImageHelper.GetSKImage(fileName, true);
        }
    }
}
