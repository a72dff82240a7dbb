using System;
using Com.Evletro.Common.Efa.Basic;

namespace Com.Evletro.Common.Util.Location.Beacon
{
	public class iBeaconResolver : BeaconResolver
	{
		public static string LOG_TAG = "iBeaconResolver";

		public override bool FillOdvFromRawBeaconData(Odv loc, EvletroBluetoothDevice beacon, byte[] scanRecord)
		{
			// The last byte read is index 29, so anything shorter than 30 bytes is rejected.
			if (scanRecord.Length < 30) {
				return false;
			}

			// Beginning of iBeacon ad packet (starting with 2=FF)
			if (scanRecord[7] != 0x02)
				return false; // FF for manufacturers specific, 02 for beginning of beacon data

			// Extracting uuid, see https://stackoverflow.com/questions/19730701/copying-part-of-an-array-to-another-array-in-c-sharp#19730731
			// https://stackoverflow.com/questions/14993632/converting-byte-array-of-length-16-to-guid-in-c-sharp#14993708
			byte[] uuid = new byte[16];
			// Bytes 9 to 24 hold the UUID; dashes are inserted from the back so that earlier
			// offsets do not shift, which gives the 8-4-4-4-12 form.
			Array.Copy(scanRecord, 9, uuid, 0, 16);
			String resultUuid = BitConverter.ToString(uuid).Replace("-", "");
			resultUuid = resultUuid.Insert(20, "-");
			resultUuid = resultUuid.Insert(16, "-");
			resultUuid = resultUuid.Insert(12, "-");
			resultUuid = resultUuid.Insert(8, "-");
			beacon.UUID = resultUuid.ToLower();


			// Extracting major
			int major = (scanRecord[25] & 0xff) * 256 + (scanRecord[26] & 0xff);
			beacon.Major = major;

			// Extracting minor
			int minor = (scanRecord[27] & 0xff) * 256 + (scanRecord[28] & 0xff);
			beacon.Minor = minor;

			// Extracting signal power
			int signalpower = (sbyte)scanRecord[29];
			int txPower = signalpower - beacon.RSSI;
			if (txPower < 1) {
				txPower = 1;
			}

			var dist = Math.Sqrt(txPower) * 4;
			if (dist <= 0) {
				dist = 1;
			}
			// this is given in meters
			beacon.Accuracy = dist;

			// try to use 3rd party beacon ID resolver and fill loc with data
			return FillOdvWithGISData(loc, beacon);
		}

		public override bool FillOdvWithGISData(Odv loc, EvletroBluetoothDevice beacon)
		{
			GisData gisData;
			// Major and minor are cast to short for the lookup, so values above 32767 become
			// negative.
			if (beacon.UUID == null || !_beaconIDResolver.TryGet(beacon.UUID, (short)beacon.Major, (short)beacon.Minor, out gisData)) {
				return false;
			}
			loc.Id = beacon.CompleteIDString.ToLower();
			loc.Level = gisData.Level;
			loc.CoordX = gisData.Longitude;
			loc.CoordY = gisData.Latitude;
			loc.Accuracy = beacon.Accuracy;
			return true;
		}
	}
}
