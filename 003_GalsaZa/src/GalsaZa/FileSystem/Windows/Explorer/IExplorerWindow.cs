using System;
using System.Collections.Generic;

namespace GalsaZa.FileSystem.Windows.Explorer
{
    /// <summary>
    /// Represents an explorer window.
    /// </summary>
    public interface IExplorerWindow : IDisposable
    {
        /// <summary>
        /// Path displayed in the explorer window address bar.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Sets the columns to display in the explorer overwriting the existing column list.
        /// </summary>
        /// <param name="columns">A collection of columns to set.</param>
        /// <returns>Result of the operation.</returns>
        ColumnOperationResult TrySetColumns(IEnumerable<ColumnListItem> columns);

        /// <summary>
        /// Adds new columns to the existing column set.
        /// </summary>
        /// <param name="columns">A collection of columns to add.</param>
        /// <returns>Result of the operation.</returns>
        ColumnOperationResult TryAddColumns(IEnumerable<ColumnListItem> columns);

        /// <summary>
        /// Gets a list of columns displayed in the current folder view
        /// </summary>
        /// <param name="columns">A collection of columns being displayed at the moment.</param>
        /// <returns>Result of the operation.</returns>
        ColumnOperationResult TryGetColumns(out IReadOnlyCollection<ColumnListItem> columns);

        /// <summary>
        /// Sets the view mode for a folder.
        /// </summary>
        /// <param name="viewMode">The view mode to set.</param>
        /// <returns>Result of the operation.</returns>
        ColumnOperationResult TrySetViewMode(FolderViewMode viewMode);

        /// <summary>
        /// Gets the view mode for a folder.
        /// </summary>
        /// <param name="viewMode">Current view mode of the folder.</param>
        /// <returns>Result of the operation.</returns>
        ColumnOperationResult TryGetViewMode(out FolderViewMode viewMode);

        /// <summary>
        /// Sets the column to sort a view by.
        /// </summary>
        /// <param name="sortBy">The column to sort by.</param>
        /// <param name="asc">Value indicating whether to sort the folder in ascending or descending order.</param>
        /// <returns>Result of the operation.</returns>
        ColumnOperationResult TrySetSort(ColumnListItem sortBy, bool asc);

        /// <summary>
        /// Gets the column to sort a view by.
        /// </summary>
        /// <param name="sortBy">Column the view is sorted by currently.</param>
        /// <param name="asc">Value indicating whether the folder is sorted in ascending or descending order.</param>
        /// <returns>Result of the operation.</returns>
        ColumnOperationResult TryGetSort(out ColumnListItem sortBy, out bool asc);

        /// <summary>
        /// Performs a refresh of the folder view associated with the browser window.
        /// </summary>
        /// <returns>Result of the operation.</returns>
        ColumnOperationResult TryRefresh();
    }
}
