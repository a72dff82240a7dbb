/*
 * Describes a sharing provider with its id, name, contact data, store links per platform and
 * operating areas; the area collection starts empty rather than null.
 */
using System.Collections.ObjectModel;

namespace Com.Evletro.Common.Efa.Basic {
    public class ModeSharer {

        public Collection<OperatingArea> OperatingAreas { get; set; } = new Collection<OperatingArea>();

        public string Name { get; set; }

        public string Id { get; set; }

        public string URL { get; set; }

        public string StoreUrl_Android { get; set; }

        public string StoreUrl_Ios { get; set; }

        public string StoreUrl_UWP { get; set; }

        public string PhoneNumber { get; set; }
    }
}
