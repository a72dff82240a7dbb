/*
 * Holds an image's coordinates, direction and capture date as strings.
 */
namespace Com.Evletro.Common.Util {
	public class ImageMetaData {
		public string[] LongLat;
		public string Direction;
		public string DateCaptured;
	}
}
