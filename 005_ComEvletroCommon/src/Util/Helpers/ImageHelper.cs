/*
 * Resolves icon names for lines, stops, mode-sharing locations, ODV entries and turn instructions
 * into Xamarin.Forms ImageSource or SkiaSharp SKImage objects. It also stores, reads and deletes
 * cropped profile pictures. Existence checks and raw bytes come from the platform
 * IImageHelperUtils service, and files from IFile, both fetched through DependencyService on each
 * call. Candidate names are tried in priority order and the first existing icon wins. Two
 * process-wide concurrent caches keyed by icon name hold loaded images, and callers that pass
 * cached: false neither read nor fill them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Storage;
using Evletro.Companion.Util;
using SkiaSharp;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util.Helpers
{
    public static class ImageHelper
    {

        /// <summary>
        /// Shared by all threads. GetLineImageSource reads it with the indexer, so it depends on
        /// GetLineImageName having stored the entry first.
        /// </summary>
        private static ConcurrentDictionary<string, ImageSource> _iconCache = new ConcurrentDictionary<string, ImageSource>();
        /// <summary>
        /// Holds decoded SkiaSharp images, separate from the ImageSource cache, so the same icon
        /// name can be cached once in each.
        /// </summary>
        private static ConcurrentDictionary<string, SKImage> _skIconCache = new ConcurrentDictionary<string, SKImage>();
        public static string ANDROID_PACKAGE;

        /// <summary>
        /// The file name prefix and storage folder used by every cropped profile image method
        /// below.
        /// </summary>
        public static string CROPPED_IMAGE_PREFIX = "CroppedProfile_";
        public static string CROPPED_IMAGE_PATH = "cropped_profile_images";

        /// <summary>
        /// Generates a list of possible line image names.
        /// The ordering of the names is equal to the priority.
        /// </summary>
        public static List<string> GetPossibleLineImageNames(string lineName, string net, int mot, string branch)
        {
            // Example: line "S 1-A", net "abc", mot 3, branch "2" gives line_s_1_a, line_s_1_a_3,
            // mot3_abc_branch2, mot3_abc, then mot_3. Spaces and dashes are replaced only in the
            // line-based names. The mot_ fallback is always added, so the list is never empty.
            List<string> result = new List<string>(5);
            string possibleImageName;
            if (lineName != null)
            {
                string name1 = null;
                name1 = "line_" + lineName.ToLower();
                name1 = name1.Replace(' ', '_');
                name1 = name1.Replace('-', '_');
                result.Add(name1);
            }
            if (lineName != null)
            {
                string name2 = null;
                name2 = "line_" + lineName.ToLower() + "_" + mot;
                name2 = name2.Replace(' ', '_');
                name2 = name2.Replace('-', '_');
                result.Add(name2);
            }
            if (net != null && branch != null)
            {
                string name3 = null;
                name3 = "mot" + mot + "_" + net.ToLower() + "_branch" + branch;
                result.Add(name3);
            }
            if (net != null)
            {
                string name4 = null;
                name4 = "mot" + mot + "_" + net.ToLower();
                result.Add(name4);
            }

            possibleImageName = "mot_" + mot;
            result.Add(possibleImageName);

            return result;
        }
        /// <summary>
        /// Gets the line icon of a line from the resources by using possible line image names.
        /// </summary>
        /// <returns>Line image source</returns>
        /// <param name="line">Line.</param>
        public static ImageSource GetLineImageSource(Line line)
        {
            // Passes MotTypeOrCode as the mode-of-transport number used in the candidate names.
            return GetLineImageSource(line.Name, line.Net, line.MotTypeOrCode, line.Branch);
        }
        ///<summary>
        /// Gets the line icon of a line from the resources by using possible line image names.
        /// </summary>
        /// <returns>Line image source</returns>
        public static ImageSource GetLineImageSource(string lineName, string net, int mot, string branch)
        {
            string iconName = GetLineImageName(lineName, net, mot, branch);
            if (iconName == null)
            {
                return null;
            }
            // The indexer is used because GetLineImageName returns a name only after finding it in
            // the cache or adding it there.
            return _iconCache[iconName];
        }
        /// <summary>
        /// Gets the line image name (if there is any image)
        /// </summary>
        /// <returns>Line image name</returns>
        /// <param name="lineName">Line.</param>
        public static string GetLineImageName(string lineName, string net, int mot, string branch)
        {
            List<string> possibleImageNames = GetPossibleLineImageNames(lineName, net, mot, branch);
            foreach (string iconName in possibleImageNames)
            {
                // A cached name returns at once, without asking the platform. Otherwise the first
                // name the platform reports as existing is loaded, cached and returned. If none
                // exists, the result is null.
                if (_iconCache.ContainsKey(iconName))
                {
                    return iconName;
                }
                if (DependencyService.Get<IImageHelperUtils>().IconExists(iconName))
                {
                    ImageSource img = GetImageSource(iconName);
                    _iconCache.GetOrAdd(iconName, img);
                    return iconName;
                }
            }
            return null;
        }

        public static ImageSource GetModeSharerImageSource(string foreignKey)
        {
            // GetModeSharerImageName returns an empty string for keys without a colon, and that
            // empty name is passed on unchanged.
            return GetImageSource(GetModeSharerImageName(foreignKey));
        }
        public static ImageSource GetModeSharerImageSource(Odv odv)
        {

            // Tries names from most to least specific. For a STATION, it tries subtype-specific
            // names with _station_empty or _station_full, then the subtype with _station, then the
            // same without subtype, then a default by station type. For a FREEFLOATER, it tries an
            // icon-specific name, then a default by vehicle type. Finally it falls back to
            // IconName and then Type. All loads bypass the cache.
            if (odv.IsModeSharer())
            {

                if (odv.CoordInfoDetail?.Type == "STATION") {
                    if (!string.IsNullOrEmpty(odv.CoordInfoDetail.Station?.StationSubType)) {
                        // A null Vehicles list makes ?.Count == 0 false, so missing vehicle data
                        // takes the _station_full branch rather than _station_empty.
                        if (odv.CoordInfoDetail?.Station?.Vehicles?.Count == 0) {
                            // These branches load the icon through GetImageSource, which
                            // resolves the file name with GetIconPath.
                            if (IconExists(odv.IconName + "_" + odv.CoordInfoDetail.Station.StationSubType.ToLower() + "_station_empty"))
                                return GetImageSource(odv.IconName + "_" + odv.CoordInfoDetail.Station.StationSubType.ToLower() + "_station_empty", cached: false);
                        } else {
                            if (IconExists(odv.IconName + "_" + odv.CoordInfoDetail.Station.StationSubType.ToLower() + "_station_full"))
                                return GetImageSource(odv.IconName + "_" + odv.CoordInfoDetail.Station.StationSubType.ToLower() + "_station_full", cached: false);
                        }
                        if (IconExists(odv.IconName + "_" + odv.CoordInfoDetail.Station.StationSubType.ToLower() + "_station"))
                            return GetImageSource(odv.IconName + "_" + odv.CoordInfoDetail.Station.StationSubType.ToLower() + "_station", cached: false);
                    }
                    if (odv.CoordInfoDetail?.Station?.Vehicles?.Count == 0) {
                        if (IconExists(odv.IconName + "_station_empty"))
                            return GetImageSource(odv.IconName + "_station_empty", cached: false);
                    } else {
                        if (IconExists(odv.IconName + "_station_full"))
                            return GetImageSource(odv.IconName + "_station_full", cached: false);
                    }
                    if (IconExists(odv.IconName + "_station"))
                        return GetImageSource(odv.IconName + "_station", cached: false);
                    // If StationType is null, the concatenation leaves an empty segment, giving
                    // "modesharer_default__station".
                    if (IconExists("modesharer_default_" + odv.CoordInfoDetail?.Station?.StationType?.ToLower() + "_station"))
                        return GetImageSource("modesharer_default_" + odv.CoordInfoDetail?.Station?.StationType?.ToLower() + "_station", cached: false);
                } else if (odv.CoordInfoDetail?.Type == "FREEFLOATER") {
                    if (IconExists(odv.IconName + "_freefloater"))
                        return GetImageSource(odv.IconName + "_freefloater", cached: false);
                    if (IconExists("modesharer_default_" + odv.CoordInfoDetail?.Vehicle?.VehicleType.ToLower() + "_freefloater"))
                        return GetImageSource("modesharer_default_" + odv.CoordInfoDetail?.Vehicle?.VehicleType.ToLower() + "_freefloater", cached: false);
                }
            }

            // This fallback is also reached by non-mode-sharer ODVs and by mode sharers whose type
            // is neither STATION nor FREEFLOATER.
            if (IconExists(odv.IconName))
            {
                return GetImageSource(odv.IconName, cached: false);
            }
            return GetImageSource(odv.Type, cached: false);
        }

        /// <summary>
        /// Takes the second colon-separated part. For example, "x:bike:7" gives "modesharer_bike".
        /// </summary>
        public static string GetModeSharerImageName(string foreignKey)
        {
            string vehicleType = "";
            if (!string.IsNullOrEmpty(foreignKey) && foreignKey.Contains(":"))
            {
                vehicleType = foreignKey.Split(':').ElementAt(1);
            }
            else
            {
                return ""; //no modeshare icon name could be created
            }
            return "modesharer_" + vehicleType;
        }

        public static ImageSource GetImageSource(string iconname, bool cached = true)
        {
            ImageSource img = null;
            // When cached is false the cache is neither read nor written. A cached null entry also
            // falls through to a fresh load.
            if (cached && _iconCache.ContainsKey(iconname))
            {
                img = _iconCache[iconname];
            }
            if (img == null && IconExists(iconname))
            {
                // GetIconPath adds the platform folder and the .png extension. If the icon does
                // not exist, the method returns null.
                img = ImageSource.FromFile(GetIconPath(iconname));
                if (cached)
                {
                    // GetOrAdd keeps whichever entry was stored first if two threads load the same
                    // icon concurrently.
                    _iconCache.GetOrAdd(iconname, img);
                }
            }

            return img;
        }

        /// <summary>
        /// Decodes the icon's raw bytes into an SKImage. An empty byte array returns null and
        /// caches nothing. SKData.CreateCopy copies the bytes into native memory before decoding.
        /// </summary>
        public static SKImage GetSKImage(string iconname, bool cached = true)
        {
            SKImage img = null;
            if (cached && _skIconCache.ContainsKey(iconname))
            {
                img = _skIconCache[iconname];
            }
            if (img == null)
            {
                if (iconname == null)
                {
                    return null;
                }
                IImageHelperUtils imlib = DependencyService.Get<IImageHelperUtils>();
                if (imlib.IconExists(iconname))
                {
                    byte[] bytes = imlib.GetImageAsByteArray(iconname);
                    if (bytes.Length == 0)
                    {
                        return null;
                    }
                    var data = SKData.CreateCopy(bytes);
                    img = SKImage.FromEncodedData(data);
                    if (cached)
                    {
                        _skIconCache.GetOrAdd(iconname, img);
                    }
                }
            }

            return img;
        }

        /// <summary>
        /// Example: "stop_3" becomes "stop_3.png", or "Resources/Images/stop_3.png" on UWP. A name
        /// that already ends in .png gets no second extension.
        /// </summary>
        public static string GetIconPath(string iconname)
        {
            String path = iconname;
            if (Device.RuntimePlatform == "UWP")
            {
                path = "Resources/Images/" + iconname;
            }
            if (!iconname.EndsWith(".png"))
            {
                path += ".png";
            }
            return path;
        }

        /// <summary>
        /// Priority order: first a stop icon for the major mode of transport, if the AppConfig flag
        /// is set and MajorMot is not -1. Next a stop icon for the corresponding line's mode. Then
        /// mode-sharer or parking icons, and finally IconName and Type. Here -1 means no mode
        /// known.
        /// </summary>
        public static ImageSource GetOdvIconSource(Odv odv)
        {
            if (AppConfig.Instance.OdvView_UseMajorMOTForIcon && odv.MajorMot != -1)
            {
                if (IconExists("stop_" + odv.MajorMot))
                {
                    return GetImageSource("stop_" + odv.MajorMot, cached: false);
                }
            }
            if (odv.CorrespondingLineMotTypeOrCode != -1)
            {
                if (IconExists("stop_" + odv.CorrespondingLineMotTypeOrCode))
                {
                    return GetImageSource("stop_" + odv.CorrespondingLineMotTypeOrCode, cached: false);
                }
            }
            if (odv.IsModeSharer())
            {
                return GetModeSharerImageSource(odv);
            }
            else if (odv.IsParkObj())
            {
                // This is the only branch here that goes through the cache, because it uses the
                // default cached: true.
                return GetImageSource(ParkingManager.Instance.GetParkingIconName(odv));
            }
            else if (IconExists(odv.IconName))
            {
                return GetImageSource(odv.IconName, cached: false);
            }
            return GetImageSource(odv.Type, cached: false);
        }
        public static ImageSource GetStopImageSource(int mot = -1)
        {
            ImageSource result = null;

            IImageHelperUtils imlib = DependencyService.Get<IImageHelperUtils>();

            string iconname = "stop_" + mot;
            // The existence check runs even for mot -1, but the result is "stop" whenever mot is
            // -1 or stop_<mot> is missing. For example, mot 5 without a stop_5 icon uses "stop".
            if (!imlib.IconExists(iconname) || mot == -1)
            {
                iconname = "stop";
            }

            if (_iconCache.ContainsKey(iconname))
            {
                result = _iconCache[iconname];
            }
            else
            {
                return GetImageSource(iconname);
            }
            return result;

        }

        public static ImageSource GetTurnInstructionImageSource(TripEvent tripEvent)
        {
            // Boarding and alighting have fixed icons. Other actions use the INDOOR_TYPE attribute
            // and the successor's level.
            if (tripEvent.CurrentAction.Equals(TripEvent.Action.ENTER))
            {
                return GetImageSource("enter_vehicle");
            }
            else if (tripEvent.CurrentAction.Equals(TripEvent.Action.LEAVE))
            {
                return GetImageSource("leave_vehicle");
            }
            string indoor_type = "";

            if (tripEvent.Attributes.ContainsKey("INDOOR_TYPE"))
            {
                indoor_type = tripEvent.Attributes["INDOOR_TYPE"];
            }

            // Without an indoor type or a following event, the icon is direction_ plus the
            // lower-cased action name.
            if (string.IsNullOrEmpty(indoor_type) || tripEvent.Successor == null)
            {
                return GetImageSource("direction_" + tripEvent.ActionName.ToLower());
            }


            if (indoor_type.Equals("ESCALATOR"))
            {
                // Level comparison: a lower successor level selects the down icon. Equal levels
                // fall to the up icon, and this holds for escalators, lifts and stairs alike.
                if (tripEvent.Successor.Location.Level < tripEvent.Location.Level)
                {
                    return GetImageSource("escalator_down");
                }
                else
                {
                    return GetImageSource("escalator_up");
                }
            }
            else if (indoor_type.Equals("LIFT") || indoor_type.Equals("ELEVATOR"))
            {
                if (tripEvent.Successor.Location.Level < tripEvent.Location.Level)
                {
                    return GetImageSource("lift_down");
                }
                else
                {
                    return GetImageSource("lift_up");
                }
            }
            else if (indoor_type.Equals("STAIRS"))
            {
                if (tripEvent.Successor.Location.Level < tripEvent.Location.Level)
                {
                    return GetImageSource("stairs_down");

                }
                else
                {
                    return GetImageSource("stairs_up");
                }
            }

            // FALLBACK FOR OTHER INDOOR_TYPES
            if (tripEvent.ActionName.ToLower().Equals("continue"))
            {
                return GetImageSource("direction_straight");
            }
            else
            {
                return GetImageSource("direction_" + tripEvent.ActionName.ToLower());
            }
        }

        public static void DeleteCroppedProfileImage(string fileName)
        {
            IFile file = DependencyService.Get<IFile>();
            // Deletes only if the file exists, so a missing file is not an error.
            if (file.FileExists(CROPPED_IMAGE_PATH, fileName))
            {
                file.DeleteFile(CROPPED_IMAGE_PATH, fileName);
            }
        }

        public static byte[] GetCroppedProfileImage(string fileName)
        {
            byte[] result = null;

            IFile file = DependencyService.Get<IFile>();
            // Returns null when no file with that name exists in the cropped profile folder.
            if (file.FileExists(CROPPED_IMAGE_PATH, fileName))
            {
                result = file.ReadBytesFromFile(CROPPED_IMAGE_PATH, fileName);
            }
            return result;
        }

        public static void SaveCroppedProfileImage(string fileName, SKBitmap bitmap)
        {
            using (MemoryStream memStream = new MemoryStream())
            using (SKManagedWStream wstream = new SKManagedWStream(memStream))
            {
                // Scales each side to 20 percent, truncated. For example, 1000x800 becomes
                // 200x160.
                SKImageInfo info = new SKImageInfo((int)(bitmap.Width * 0.2), (int)(bitmap.Height * 0.2));

                // The resized bitmap replaces the local reference. The encoded PNG bytes are
                // collected in memStream and written once the encoding is done.
                bitmap = bitmap.Resize(info, SKBitmapResizeMethod.Hamming);
                // encodes the image data into the SKWStream (in this case, 'wstream') as PNG image data
                SKPixmap.Encode(wstream, bitmap, SKEncodedImageFormat.Png, 10);

                // The data has now been encoded into the memStream, convert into byte array
                byte[] data = memStream.ToArray();

                // save file on filesystem
                DependencyService.Get<IFile>().WriteBytesToFile(CROPPED_IMAGE_PATH, fileName, data);
            }
        }

        public static string GenerateProfileImageName()
        {
            // Draws random numbers until a name not already in the profile folder is found. The
            // name has no extension.
            Random rnd = new Random();
            string resultName = CROPPED_IMAGE_PREFIX + rnd.Next(Int32.MaxValue);

            while (DependencyService.Get<IFile>().FileExists(CROPPED_IMAGE_PATH, resultName))
            {
                resultName = CROPPED_IMAGE_PREFIX + rnd.Next(Int32.MaxValue);
            }
            return resultName;
        }

        /// <summary>
        /// Asks the platform service on every call and does not consult either cache.
        /// </summary>
        public static bool IconExists(string iconname)
        {
            return DependencyService.Get<IImageHelperUtils>().IconExists(iconname);
        }
    }
}
