/*
 * Holds one permission name per platform (Android, iOS, UWP) and a rationale text ID, all set once
 * in the constructor and read-only afterwards.
 */
namespace Com.Evletro.Common.Util
{
	public class EvletroPermission
	{
		public string AndroidPermission { get; }
		public string IOSPermission { get; }
		public string UWPPermission { get; }
		public string RationaleTextId { get; }

		public EvletroPermission(string androidPermission, string iOSPermission, string uwpPermission, string rationaleTextId)
		{
			AndroidPermission = androidPermission;
			IOSPermission = iOSPermission;
			UWPPermission = uwpPermission;
			RationaleTextId = rationaleTextId;
		}
	}
}
