using System.Collections.Generic;
using JetBrains.Annotations;

namespace RBush
{
    /// <summary>
    /// Represents an spatial database.
    /// </summary>
    public interface ISpatialDatabase<T> : ISpatialIndex<T>
    {
        /// <summary>
        /// Inserts an item in the database.
        /// </summary>
        /// <param name="item">Item to insert.</param>
        /// <remarks>Inserting items into a database one-by-one is considerably slower than bulk loading them using <see cref="BulkLoad"/> method.</remarks>
        void Insert([NotNull] T item);

        /// <summary>
        /// Removes an item from the database.
        /// </summary>
        /// <param name="item">Item to remove.</param>
        void Delete([NotNull] T item);

        /// <summary>
        /// Removes all items from the database.
        /// </summary>
        void Clear();

        /// <summary>
        /// Performs bulk loading of a given list of items into the database.
        /// </summary>
        /// <param name="items">Items to bulk load.</param>
        /// <remarks>
        /// The whole database tree is rebuilt upon bulk loading one-by-one.
        /// Make sure your bulk loads all your data into the database in one go, or otherwise use <see cref="Insert"/> method to insert items one-by-one.
        /// </remarks>
        void BulkLoad([NotNull] IEnumerable<T> items);
    }
}
