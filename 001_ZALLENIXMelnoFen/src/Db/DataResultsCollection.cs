using System.Collections.Generic;

namespace ZALLENIX.MelnoFen.Db
{
    /// <summary>
    /// Defines the <see cref="DataResultsCollection{T}" />.
    /// </summary>
    public class DataResultsCollection<T> : DbDataItemCollection, IEnumerable<T>, System.Collections.IEnumerable
        where T : DbDataItem, new()
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataResultsCollection{T}"/> class.
        /// </summary>
        public DataResultsCollection()
           : base(() => new T())
        {
        }

        /// <inheritdoc/>
        public new IEnumerator<T> GetEnumerator()
        {
            foreach (IDataItem item in this.Items)
            {
                // The cast assumes every item is a T, as rows made by the base's new T() factory
                // are; any other IDataItem throws InvalidCastException when enumeration reaches
                // it.
                yield return (T)item;
            }
        }

        /// <inheritdoc/>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Routes non-generic enumeration through the typed iterator, so both paths yield the
            // same items.
            return this.GetEnumerator();
        }
    }
}
