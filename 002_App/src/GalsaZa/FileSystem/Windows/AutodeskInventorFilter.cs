using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Localization;

namespace GalsaZa.FileSystem.Windows
{
	/// <summary>
	/// AutodeskInventorFilter is used to hide Autodesk Inventor hidden files.
	/// </summary>
	public class AutodeskInventorFilter : FileSystemFilter
	{
		/// <summary>
		/// Indicates whether content is sent on unlock.
		/// </summary>
		public bool SendContentOnUnlock { get; set; } = false;

		/// <summary>
		/// Extensions
		/// </summary>
		public static System.Collections.Generic.List<string> Extensions =
			new System.Collections.Generic.List<string>
			{
				StringTable.DecodedText242(),
				StringTable.DecodedText235(),
				StringTable.DecodedText243(),
				StringTable.DecodedText244(),
				StringTable.DecodedText245(),
			};

		/// <inheritdoc />
		public override async Task<bool> FilterAsync(SyncDirection direction, OperationType operationType, string? path,
			FileSystemItemType itemType, string? newPath, IOperationContext operationContext)
		{
			// The base result is ignored; this filter decides on its own rules below.
			await base.FilterAsync(direction, operationType, path, itemType, newPath, operationContext);
			// Folders are never filtered by this filter.
			if (itemType == FileSystemItemType.Folder)
				return false;

			if (!string.IsNullOrWhiteSpace(path) && IsTildeFileExtension(path))
				return true;

			if (!string.IsNullOrWhiteSpace(newPath) && IsTildeFileExtension(newPath!))
				return true;

			// Unlike the other filters, lock files do not hold back content updates here.
			switch (operationType)
			{
				case OperationType.Move:
				case OperationType.MoveTo:
					if (FilterHelper.IsLocalResourceFolder(newPath))
						return true;

					return false;
				default:
					return false;
			}
		}

		/// <summary>
		/// Determine if this is lock file based on file name.
		/// </summary>
		/// <param name="path">Path to check.</param>
		/// <returns></returns>
		private static bool IsTildeFileExtension(string? path)
		{
			var extension = Path.GetExtension(path);
			string name = Path.GetFileNameWithoutExtension(path);
			return extension.Equals(StringTable.DecodedText226(), StringComparison.InvariantCultureIgnoreCase) ||
				   name.EndsWith(StringTable.DecodedText239()) ||
				   (path.Contains(StringTable.DecodedText240()) && name.Contains(StringTable.DecodedText241()) && Extensions.Contains(extension.ToLower()));
		}
	}
}
