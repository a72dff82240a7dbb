using System.Threading.Tasks;

namespace Com.Evletro.Common.Sharing
{
    /// <summary>
    /// Interface for classes that want to tell the Sharing Manager that they are ready to share.
    /// </summary>
    public interface IShareableContentProvider
    {
        /// <summary>
        /// The label to display to the user in a list of multiple share providers.
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// Execute the actual share action with the shareable content of this instance.
        /// </summary>
        /// <returns>True if shared correctly, false if error occured. This return value can be ignored by the manage if not needed.</returns>
        public Task<bool> Share();

    }
}
