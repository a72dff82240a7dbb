/*
 * Builds display strings for a mode-sharing location (Odv) based on its coordinate detail type,
 * "STATION" or "FREEFLOATER". GetFullName fills the <name>, <place> and <separator> tokens of a
 * shared pattern from OdvNamingCustomizer. GetPlaceNameText and GetNameText return the place part
 * and the name part on their own. Where a provider name is available, looked up through
 * ModeSharingManager.Instance by ProviderID, it is preferred over the Odv's own Name. The methods
 * share no state and are virtual, so a subclass can override each one separately.
 */
using System;
using System.Linq;
using Com.Evletro.Common.Efa;

namespace Com.Evletro.Common.Util
{
    public class ModeSharingCustomizer
    {
        public virtual String GetFullName(Efa.Basic.Odv odv)
        {
            String fullNamePattern = OdvNamingCustomizer.FULL_NAME_PATTERN;
            String fullNameSeparator = OdvNamingCustomizer.FULL_NAME_SEPARATOR;
            // The result starts as the raw pattern, and each token is replaced in turn, so a token
            // missing from the pattern is simply never filled.
            String name = fullNamePattern;
            if (fullNamePattern.Contains("<name>"))
            {
                // Other types, and a station with no ProviderID, leave <name> unreplaced here; the
                // check further down then removes it.
                if (odv.CoordInfoDetail.Type.Equals("STATION"))
                {
                    if (!String.IsNullOrEmpty(odv.CoordInfoDetail?.ProviderID))
                    {
                        if (!String.IsNullOrEmpty(ModeSharingManager.Instance.GetProvider(odv.CoordInfoDetail.ProviderID)?.Name))
                        {
                            name = name.Replace("<name>", ModeSharingManager.Instance.GetProvider(odv.CoordInfoDetail.ProviderID)?.Name);
                        }
                        else
                        {
                            name = name.Replace("<name>", odv.Name);
                        }
                    }
                }
                else if (odv.CoordInfoDetail.Type.Equals("FREEFLOATER"))
                {
                    String vehicleName = "";
                    if (!String.IsNullOrEmpty(odv.CoordInfoDetail?.ProviderID))
                    {
                        if (!String.IsNullOrEmpty(ModeSharingManager.Instance.GetProvider(odv.CoordInfoDetail.ProviderID)?.Name))
                        {
                            vehicleName = ModeSharingManager.Instance.GetProvider(odv.CoordInfoDetail.ProviderID)?.Name;
                        }
                        else
                        {
                            vehicleName = odv.Name;
                        }
                    }

                    if (!String.IsNullOrEmpty(odv.CoordInfoDetail.Vehicle.VehicleModel))
                    {
                        // For example, provider name "X" and model "M" give "X M". With no
                        // ProviderID, vehicleName stays empty and the result is " M", with a
                        // leading space. The model takes precedence over the category.
                        vehicleName = vehicleName + " " + odv.CoordInfoDetail.Vehicle.VehicleModel;
                    } else if (!String.IsNullOrEmpty(odv.CoordInfoDetail.Vehicle.CategoryName))
                    {
                        vehicleName = vehicleName + " " + odv.CoordInfoDetail.Vehicle.CategoryName;
                    }
                    name = name.Replace("<name>", vehicleName);
                }

                // Any leftover <name> is blanked and the separator is cleared, so a pattern such
                // as "<name><separator><place>" doesn't start with a stray separator.
                if (name.Contains("<name>"))
                {
                    name = name.Replace("<name>", "");
                    fullNameSeparator = "";
                }
            }

            if (fullNamePattern.Contains("<place>"))
            {
                // The station address replaces <place> first, so the PlaceName step below finds no
                // token and leaves the name and the separator as they are.
                if (odv.CoordInfoDetail.Type.Equals("STATION") && !String.IsNullOrEmpty(odv.CoordInfoDetail.Station.Address))
                {
                    name = name.Replace("<place>", odv.CoordInfoDetail.Station.Address);
                }

                // Postcode-type Odvs never use PlaceName; their <place> falls through to the
                // blanking branch, which also clears the separator.
                if (!odv.Type.Equals(Efa.Basic.Odv.TYPE_ODV_POSTCODE) && odv.PlaceName != null && odv.PlaceName.Length > 0 && name.Contains("<place>"))
                {
                    name = name.Replace("<place>", odv.PlaceName);
                }
                else if (name.Contains("<place>"))
                {
                    name = name.Replace("<place>", "");
                    fullNameSeparator = "";
                }
            }

            // The separator is substituted last so that either blanking branch above can still
            // empty it first.
            name = name.Replace("<separator>", fullNameSeparator);
            // Newlines in any substituted value are flattened to spaces, giving one line of text.
            name = name.Replace(Environment.NewLine, " ");
            return name;
        }

        public virtual String GetPlaceNameText(Efa.Basic.Odv odv)
        {
            // The station address comes first; otherwise the free-floater model, then its
            // category. Failing these, the result is the trimmed PlaceName, or an empty string
            // when PlaceName is null.
            if (odv.CoordInfoDetail.Type.Equals("STATION"))
            {
                if (!String.IsNullOrEmpty(odv.CoordInfoDetail.Station.Address))
                {
                    return odv.CoordInfoDetail.Station.Address;
                }
            }
            else if (odv.CoordInfoDetail.Type.Equals("FREEFLOATER"))
            {
                if (!String.IsNullOrEmpty(odv.CoordInfoDetail.Vehicle.VehicleModel))
                {
                    return odv.CoordInfoDetail.Vehicle.VehicleModel;
                }

                if (!String.IsNullOrEmpty(odv.CoordInfoDetail.Vehicle.CategoryName))
                {
                    return odv.CoordInfoDetail.Vehicle.CategoryName;
                }
            }

            if (odv?.PlaceName == null)
            {
                return String.Empty;
            }

            return odv.PlaceName.Trim();
        }

        public virtual String GetNameText(Efa.Basic.Odv odv)
        {
            // Only null is rejected here, so an empty provider name is still returned, unlike
            // GetFullName, which falls back to odv.Name on an empty name too.
            if (ModeSharingManager.Instance.GetProvider(odv.CoordInfoDetail.ProviderID)?.Name != null)
            {
                return ModeSharingManager.Instance.GetProvider(odv.CoordInfoDetail.ProviderID)?.Name;
            }

            if (odv?.Name == null)
            {
                return String.Empty;
            }

            return odv.Name;
        }
    }
}
