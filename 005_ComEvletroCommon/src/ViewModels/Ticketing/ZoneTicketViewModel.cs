/*
 * Shows a ticket as a sorted list of tariff zones instead of a name and price. The constructor
 * copies the zones, sorts them, and joins them with ", " into the text returned as TicketName.
 * TicketPrice is empty and the purchase button is always hidden.
 */
using Com.Evletro.Common.Efa.Basic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Evletro.Common.ViewModels.Ticketing
{
    public class ZoneTicketViewModel : TicketViewModel
    {
        List<String> _zones;
        String _zoneStr = "";

        public ZoneTicketViewModel(Ticket ticket, List<String> tarifZones) : base(ticket)
        {
            // The list is copied, so sorting never reorders the caller's list.
            _zones = new List<String>(tarifZones);
            SortTarifZones();

            // Example: zones ["3","1","2"] sort and join to "1, 2, 3".
            for (int i = 0; i < _zones.Count(); i++)
            {
                if (i > 0)
                {
                    _zoneStr += ", ";
                }
                _zoneStr += _zones[i];
            }
        }

        private void SortTarifZones()
        {
            _zones.Sort((s1, s2) =>
            {
                int sort = 0;
                // Zones are compared as numbers only when both parse, so "9" sorts before "10". A
                // mixed pair such as "2" and "A" falls back to string CompareTo.
                if (IsNumeric(s1) && IsNumeric(s2))
                {
                    double zone1 = Double.Parse(s1);
                    double zone2 = Double.Parse(s2);

                    if (zone1 > zone2)
                    {
                        sort = 1;
                    }
                    else if (zone1 == zone2)
                    {
                        sort = 0;
                    }
                    else
                    {
                        sort = -1;
                    }
                }
                else
                {
                    sort = s1.CompareTo(s2);
                }
                return sort;
            });
        }

        private bool IsNumeric(object Expression)
        {
            // Parsing uses the invariant culture with NumberStyles.Any, so only the success of the
            // parse is used here.
            return Double.TryParse(Convert.ToString(Expression),
                                   System.Globalization.NumberStyles.Any,
                                   System.Globalization.NumberFormatInfo.InvariantInfo,
                                   out _);
        }

        public override string TicketName
        {
            get
            {
                return _zoneStr;
            }
        }

        public override string TicketPrice
        {
            get
            {
                return "";
            }
        }

        public override bool ShowPurchaseButton
        {
            get
            {
                return false;
            }
        }

    }
}
