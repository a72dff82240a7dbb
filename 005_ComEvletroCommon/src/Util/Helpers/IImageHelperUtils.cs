/*
 * Declares loading an icon by name as bytes and checking whether it exists.
 */
namespace Com.Evletro.Common.Util.Helpers
{
    public interface IImageHelperUtils
    {
        byte[] GetImageAsByteArray(string iconname);

        bool IconExists(string iconname);
    }
}
