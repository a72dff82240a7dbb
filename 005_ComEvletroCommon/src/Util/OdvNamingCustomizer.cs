/*
 * Builds display strings for location objects by filling placeholder patterns with name, place and
 * platform text. Each builder starts from a pattern, replaces every placeholder with real text or
 * with nothing, and drops the separator next to a part that ends up empty, so no dangling comma
 * remains. Mode-sharing locations take their own path: stations show the provider name and station
 * address, free-floating vehicles the provider name plus vehicle model or category. Line breaks in
 * the result become spaces, and the builders are virtual so a subclass can override them.
 */
using System;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Efa.Basic;


namespace Com.Evletro.Common.Util
{
    public class OdvNamingCustomizer
    {
        // example: station, [placeName]
        public static string FULL_NAME_PATTERN = "<name><separator><place>";
        /// <summary>
        /// The Contains checks in the builders test these static fields, so a placeholder removed
        /// from a pattern is skipped entirely.
        /// </summary>
        public static string FULL_NAME_WITHPLATFORM_PATTERN = "<name><separator><place><platformseparator><platform>";

        /// <summary>
        /// Dropped from the output whenever the name or place part beside it is empty.
        /// </summary>
        public static string FULL_NAME_SEPARATOR = ", ";
        public static string FULL_NAME_PLATFORM_SEPARATOR = " ";


        public virtual string GetFullName(Odv odv){
            
            // Mode-sharing locations go to their own builders, which read CoordInfoDetail in
            // addition to Name and PlaceName.
            if(odv.IsModeSharer())
            {
                return GetFullNameForModeSharer(odv);
            }
            
            string separator = FULL_NAME_SEPARATOR;
            string pattern = FULL_NAME_PATTERN;
            if (FULL_NAME_PATTERN.Contains("<name>"))
            {
                if (odv.Name != null && odv.Name.Length > 0)
                {
                    pattern = pattern.Replace("<name>", odv.Name);
                }
                else
                {
                    pattern = pattern.Replace("<name>", "");
                    separator = "";
                }
            }
            if (FULL_NAME_PATTERN.Contains("<place>"))
            {
                // The place is left out for postcodes and when the name already contains it after
                // a space or equals it: name "Market Square Springfield" with place "Springfield"
                // gives "Market Square Springfield", while name "Central Station" gives "Central
                // Station, Springfield".
                if (!odv.Type.Equals("postcode") && odv.PlaceName != null && odv.PlaceName.Length > 0)
                {
                    if((odv.Name == null || (!odv.Name.Contains(" " + odv.PlaceName) && !odv.Name.Equals(odv.PlaceName))))
                    {
                        pattern = pattern.Replace("<place>", odv.PlaceName);
                    }
                    else
                    {
                        pattern = pattern.Replace("<place>", "");
                        separator = "";
                    }
                    
                }
                else
                {
                    pattern = pattern.Replace("<place>", "");
                    separator = "";
                }
            }
            // Done last because the name and place branches above decide whether the separator
            // survives; a name-only result such as "Central Station" therefore has no trailing
            // comma.
            pattern = pattern.Replace("<separator>", separator);
            pattern = pattern.Replace(Environment.NewLine, " ");
            return pattern;
        }

        /// <summary>
        /// Unlike GetFullName this does not branch for mode-sharing locations. Example: name
        /// "Central Station", place "Springfield", platform "3" gives "Central Station, Springfield
        /// 3"; without a platform the space before it is dropped too.
        /// </summary>
        public virtual string GetFullNameWithPlatform(Odv odv)
        {
            string separator = FULL_NAME_SEPARATOR;
            string platformSeparator = FULL_NAME_PLATFORM_SEPARATOR;
            string pattern = FULL_NAME_WITHPLATFORM_PATTERN;
            if (FULL_NAME_WITHPLATFORM_PATTERN.Contains("<name>"))
            {
                if (odv.Name != null && odv.Name.Length > 0)
                {
                    pattern = pattern.Replace("<name>", odv.Name);
                }
                else
                {
                    pattern = pattern.Replace("<name>", "");
                    separator = "";
                }
            }
            if (FULL_NAME_WITHPLATFORM_PATTERN.Contains("<place>"))
            {
                // Like GetFullName, a missing name still shows the place when one is
                // present.
                if (!odv.Type.Equals("postcode") && odv.PlaceName != null && odv.PlaceName.Length > 0 && 
                    (odv.Name == null || (!odv.Name.Contains(" " + odv.PlaceName) && 
                    !odv.Name.Equals(odv.PlaceName))))
                {
                    pattern = pattern.Replace("<place>", odv.PlaceName);
                }
                else
                {
                    pattern = pattern.Replace("<place>", "");
                    separator = "";
                }
            }
            if (FULL_NAME_WITHPLATFORM_PATTERN.Contains("<platform>"))
            {
                if (odv.PlatformString != null && odv.PlatformString.Length > 0)
                {
                    pattern = pattern.Replace("<platform>", odv.PlatformString);
                }
                else
                {
                    pattern = pattern.Replace("<platform>", "");
                    platformSeparator = "";
                }
            }
            pattern = pattern.Replace("<separator>", separator);
            pattern = pattern.Replace("<platformseparator>", platformSeparator);
            pattern = pattern.Replace(Environment.NewLine, " ");
            return pattern;
        }
        
        public virtual string GetFullNameForModeSharer(Odv odv)
        {
            // Any type other than "STATION" is treated as a vehicle.
            if (odv.CoordInfoDetail.Type.Equals("STATION"))
            {
                return GetFullNameForModeSharerStation(odv);
            }
            return GetFullNameForModeSharerVehicle(odv);
        }

        protected virtual string GetFullNameForModeSharerVehicle(Odv odv)
        {
            string separator = FULL_NAME_SEPARATOR;
            string pattern = FULL_NAME_PATTERN;
            if (FULL_NAME_PATTERN.Contains("<name>"))
            {
                string nameText = "";
                // The provider name registered in ModeSharingManager is preferred; the location's
                // own Name is used only when no such name exists, and nothing is used when there
                // is no ProviderID.
                if (!string.IsNullOrEmpty(odv.CoordInfoDetail?.ProviderID))
                {
                    if (!string.IsNullOrEmpty(ModeSharingManager.Instance.GetProvider(odv.CoordInfoDetail.ProviderID)?.Name))
                    {
                        nameText = ModeSharingManager.Instance.GetProvider(odv.CoordInfoDetail.ProviderID)?.Name;
                    }
                    else
                    {
                        nameText = odv.Name;
                    }
                }

                // The vehicle model is preferred over the category: provider "Provider A" with
                // model "E2" gives "Provider A E2".
                if (!string.IsNullOrEmpty(odv.CoordInfoDetail.Vehicle.VehicleModel))
                {
                    nameText = nameText + " " + odv.CoordInfoDetail.Vehicle.VehicleModel;
                }
                else if(!string.IsNullOrEmpty(odv.CoordInfoDetail.Vehicle.CategoryName))
                {
                    nameText = nameText + " " + odv.CoordInfoDetail.Vehicle.CategoryName;
                }

                pattern = pattern.Replace("<name>", nameText);

                if (pattern.Contains("<name>"))
                {
                    pattern = pattern.Replace("<name>", "");
                    separator = "";
                }
            }
            if (FULL_NAME_PATTERN.Contains("<place>"))
            {
                // Unlike GetFullName, the place is not compared with the name text here.
                if (!odv.Type.Equals("postcode") && odv.PlaceName != null && odv.PlaceName.Length > 0 && pattern.Contains("<place>"))
                {
                    pattern = pattern.Replace("<place>", odv.PlaceName);
                }
                else
                {
                    pattern = pattern.Replace("<place>", "");
                    separator = "";
                }
            }
            pattern = pattern.Replace("<separator>", separator);
            pattern = pattern.Replace(Environment.NewLine, " ");
            return pattern;
        }

        protected virtual string GetFullNameForModeSharerStation(Odv odv)
        {
            string separator = FULL_NAME_SEPARATOR;
            string pattern = FULL_NAME_PATTERN;
            if (FULL_NAME_PATTERN.Contains("<name>"))
            {
                // Without a ProviderID the placeholder stays, so the check below removes it and
                // drops the separator.
                if (!string.IsNullOrEmpty(odv.CoordInfoDetail?.ProviderID))
                {
                    if (!string.IsNullOrEmpty(ModeSharingManager.Instance.GetProvider(odv.CoordInfoDetail.ProviderID)?.Name))
                    {
                        pattern = pattern.Replace("<name>", ModeSharingManager.Instance.GetProvider(odv.CoordInfoDetail.ProviderID)?.Name);
                    }
                    else
                    {
                        pattern = pattern.Replace("<name>", odv.Name);
                    }
                }

                if (pattern.Contains("<name>"))
                {
                    pattern = pattern.Replace("<name>", "");
                    separator = "";
                }
            }
            if (FULL_NAME_PATTERN.Contains("<place>"))
            {
                // The station's address takes precedence over the location's place name.
                if (!string.IsNullOrEmpty(odv.CoordInfoDetail.Station.Address))
                {
                    pattern = pattern.Replace("<place>", odv.CoordInfoDetail.Station.Address);
                }
                else if (!odv.Type.Equals("postcode") && !string.IsNullOrEmpty(odv.PlaceName) && pattern.Contains("<place>"))
                {
                    pattern = pattern.Replace("<place>", odv.PlaceName);
                }
                else
                {
                    pattern = pattern.Replace("<place>", "");
                    separator = "";
                }
            }
            pattern = pattern.Replace("<separator>", separator);
            pattern = pattern.Replace(Environment.NewLine, " ");
            return pattern;
        }

        internal string GetVehicleSharingStationDescription(Odv odv)
        {
            if (odv == null)
            {
                return "";
            }

            // The localized template's -name- and -placeName- tokens are replaced with the
            // location's name and place; a null odv gives an empty string instead.
            return I18n.I18n.Get("ModeSharing_StationDescription_Template", null).Replace("-name-", odv.Name).Replace("-placeName-", odv.PlaceName);
        }

        public virtual string GetPlaceNameText(Odv odv)
        {
            // For mode-sharing stations the address, and for free-floating vehicles the model or
            // else the category, stand in for the place; any other case, or a missing value, falls
            // through to the trimmed PlaceName.
            if (odv.IsModeSharer())
            {
                if (odv.CoordInfoDetail.Type.Equals("STATION"))
                {
                    if (!string.IsNullOrEmpty(odv.CoordInfoDetail.Station.Address))
                    {
                        return odv.CoordInfoDetail.Station.Address;
                    }
                }
                else if (odv.CoordInfoDetail.Type.Equals("FREEFLOATER"))
                {
                    if (odv.CoordInfoDetail?.Vehicle != null)
                    {
                        if (!string.IsNullOrEmpty(odv.CoordInfoDetail.Vehicle.VehicleModel))
                        {
                            return odv.CoordInfoDetail.Vehicle.VehicleModel;
                        }
                        else if (!string.IsNullOrEmpty(odv.CoordInfoDetail.Vehicle.CategoryName))
                        {
                            return odv.CoordInfoDetail.Vehicle.CategoryName;
                        }
                    }
                }
                
                if (odv?.PlaceName == null)
                {
                    return string.Empty;
                }
                return odv.PlaceName.Trim();
                

            }
            // A null place name becomes an empty string; otherwise surrounding whitespace is
            // trimmed.
            if (odv?.PlaceName == null)
            {
                return string.Empty;
            }
            return odv.PlaceName.Trim();
        }

        public virtual string GetNameText(Odv odv)
        {
            if (odv.IsModeSharer())
            {
                // The provider name comes first, then the location's Name; a null name becomes an
                // empty string.
                if (ModeSharingManager.Instance.GetProvider(odv.CoordInfoDetail.ProviderID)?.Name != null)
                {
                    return ModeSharingManager.Instance.GetProvider(odv.CoordInfoDetail.ProviderID)?.Name;
                }
                else
                {
                    if (odv?.Name == null)
                    {
                        return string.Empty;
                    }
                    return odv.Name;
                }
            }
            else
            {
                if (odv.Name == null)
                {
                    return string.Empty;
                }
                return odv.Name;
            }
        }
    }
}
