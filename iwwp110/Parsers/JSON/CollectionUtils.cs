namespace Tool.Parsers.JSON
{
    using System.Collections.Generic;

    /// <summary>
    /// Used by JsonSerializer.
    /// </summary>
    internal static class CollectionUtils
    {
        #region Public methods

        /// <summary>
        /// Determines whether the collection is null or empty.
        /// </summary>
        /// <typeparam name="T">Generic parameter.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <returns>Is collection empty or not.</returns>
        public static bool IsNullOrEmpty<T>(ICollection<T> collection)
        {
            // Count is read only for a non-null collection, so null returns true without throwing.
            return collection == null || collection.Count == 0;
        }

        #endregion Public methods
    }
}
