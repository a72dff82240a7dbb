using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace RBush
{
    /// <summary>
    /// Represents a spatial index.
    /// </summary>
    public interface ISpatialIndex<out T>
    {
        /// <summary>
        /// Searches for a list of items within specified bounding box and returns them.
        /// </summary>
        /// <returns>A list of items within specified bounding box.</returns>
        [NotNull]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IReadOnlyList<T> Search();

        /// <summary>
        /// Searches for a list of items within specified bounding box and returns them.
        /// </summary>
        /// <param name="boundingBox">Bounding box to search for items in.</param>
        /// <returns>A list of items within specified bounding box.</returns>
        [NotNull]
        IReadOnlyList<T> Search(in Envelope boundingBox);
    }
}
