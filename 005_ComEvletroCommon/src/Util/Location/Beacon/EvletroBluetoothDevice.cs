/*
 * Holds one scanned Bluetooth beacon's identity, signal strength and distance estimate, and
 * formats that identity as one string used for lookup and logging.
 */
using System.Text;

namespace Com.Evletro.Common.Util.Location.Beacon
{
	public class EvletroBluetoothDevice
	{
		public string Name { get; set; }

		/// <summary>
		/// Returns e.g. "UUID:MAJOR:MINOR" with MAJOR and MINOR in hex (upper case)
		/// </summary>
		public string CompleteIDString {
			// ToString("X") gives unpadded upper-case hex, so Major 10 and Minor 255 yield
			// "<UUID>:A:FF".
			get => (this.UUID + ":" + this.Major.ToString("X") + ":" + this.Minor.ToString("X"));
		}
		public string UUID { get; set; }
		public int Major { get; set; }
		public int Minor { get; set; }
		public int RSSI { get; set; }

		/// <summary>
		/// Accuracy in meters
		/// </summary>
		public double Accuracy { get; set; }

		public override string ToString()
		{
			var sb = new StringBuilder("(");
			// The Name segment is left out when Name is null, while ID, RSSI and Accuracy always
			// appear.
			if (this.Name != null) {
				sb.Append("Name="); sb.Append(this.Name); sb.Append(";");
			}
			sb.Append("ID="); sb.Append(this.CompleteIDString); sb.Append(";");
			sb.Append("RSSI="); sb.Append(this.RSSI); sb.Append(";");
			sb.Append("Accuracy="); sb.Append(this.Accuracy);
			sb.Append(")");
			return sb.ToString();
		}
	}
}
