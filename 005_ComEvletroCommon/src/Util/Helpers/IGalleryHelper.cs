/*
 * Declares getting an image from the device gallery asynchronously as a stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace Com.Evletro.Common.Util.Helpers
{
    public interface IGalleryHelper
    {
        Task<Stream> GetImageStreamFromGalleryAsync();
    }
}
