/*
 * Base extractor for vehicle IDs in scanned URLs; this default recognizes nothing and returns
 * false with a null vehicle. CreateInstance builds TEMPLATE_TYPE, so a subclass set there supplies
 * its own ExtractIdFromUrl.
 */
using System;
using static Com.Evletro.Common.Efa.Basic.Odv;

namespace Com.Evletro.Common.ModeSharing
{
	public class ModeSharingQRCodeVehicleIDExtractor
	{

		public static Type TEMPLATE_TYPE = typeof(ModeSharingQRCodeVehicleIDExtractor);

		public static ModeSharingQRCodeVehicleIDExtractor CreateInstance()
        {
            return (ModeSharingQRCodeVehicleIDExtractor)Activator.CreateInstance(TEMPLATE_TYPE);
		}

		public virtual bool ExtractIdFromUrl(string url, out Vehicle vehicle)
		{
			vehicle = null;
			return false;
		}

	}

}
