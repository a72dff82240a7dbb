/*
 * Distinguishes image files from video files.
 */
namespace Com.Evletro.Common.Util
{
    public enum MediaFileType
    {
        Image,
        Video
    }
}
