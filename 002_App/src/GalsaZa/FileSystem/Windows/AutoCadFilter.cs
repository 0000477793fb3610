using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Localization;


namespace GalsaZa.FileSystem.Windows
{
	/// <summary>
	/// AutoCadFilter is used to hide AutoCad lock and temporary files.
	/// </summary>
	public class AutoCadFilter : FileSystemFilter
	{
		/// <summary>
		/// Indicates whether content updates of a file are filtered while the file has a lock file beside it.
		/// </summary>
		public bool SendContentOnUnlock { get; set; } = false;
		/// <summary>
		/// Extensions
		/// </summary>
		public static System.Collections.Generic.List<string> Extensions =
			new System.Collections.Generic.List<string>
			{
				StringTable.DecodedText235(),
				StringTable.DecodedText236(),
				StringTable.DecodedText237(),
				StringTable.DecodedText238(),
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

			// A rename onto a hidden name is filtered, as is one away from it.
			if (!string.IsNullOrWhiteSpace(newPath) && IsTildeFileExtension(newPath!))
				return true;

			switch (operationType)
			{
				case OperationType.Create:
				case OperationType.Update:
					// Content updates are held back while a lock file exists only when this option
					// is on.
					if (SendContentOnUnlock)
					{
						if (HasCompanionFile(path))
							return true;
					}

					return false;
				// This operation is held back whenever a lock file exists, regardless of the
				// option.
				case OperationType.Unlock:
					if (HasCompanionFile(path))
						return true;

					return false;
				case OperationType.Move:
				case OperationType.MoveTo:
					// Moves into a local resource folder are filtered.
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
			return extension.Equals(StringTable.DecodedText226(), StringComparison.InvariantCultureIgnoreCase) ||
				extension.Equals(StringTable.DecodedText229(), StringComparison.InvariantCultureIgnoreCase) ||
				extension.Equals(StringTable.DecodedText230(), StringComparison.InvariantCultureIgnoreCase) ||
				extension.Equals(StringTable.DecodedText231(), StringComparison.InvariantCultureIgnoreCase) ||
				(string.IsNullOrEmpty(extension) && Path.GetFileName(path).StartsWith(StringTable.DecodedText232(), StringComparison.InvariantCultureIgnoreCase)) ||
				(string.IsNullOrEmpty(extension) && Path.GetFileName(path).StartsWith(StringTable.DecodedText233(), StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// Determine if this is lock file based on folder content.
		/// </summary>
		/// <param name="path">Path to check.</param>
		/// <returns></returns>
		internal static bool HasCompanionFile(string? path)
		{
			string? metaFile = GetLockFilePath(path);
			return metaFile != null;
		}

		/// <summary>
		/// Gets lock file.
		/// </summary>
		/// <param name="path">Target path.</param>
		/// <returns>Returns lock file associated with a given target file.</returns>
		private static string? GetLockFilePath(string? path)
		{
			// The lock file is the same path with its extension swapped, so only the folder of the
			// file is looked in.
			string lockFile = Path.ChangeExtension(path, StringTable.DecodedText234());
			return (File.Exists(lockFile) ? lockFile : null);
		}
	}
}
