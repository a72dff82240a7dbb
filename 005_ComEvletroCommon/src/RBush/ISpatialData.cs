using System.Runtime.CompilerServices;

namespace RBush
{
    /// <summary>
    /// Represents data used in a spatial database.
    /// </summary>
    public interface ISpatialData
    {
        /// <summary>
        /// Gets the envelope of the spatial data.
        /// </summary>
        ref Envelope Envelope { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; }
    }
}
