using System.Threading.Tasks;

namespace Com.Evletro.Common.Util.Web
{
    /// <summary>
    /// Provides both a synchronous and an asynchronous way to clear cookies.
    /// </summary>
    public interface IClearCookies
    {
        /// <summary>
        ///   Clearing all cookies.
        /// </summary>
        public void Clear();

        public Task ClearAsync();
    }
}
