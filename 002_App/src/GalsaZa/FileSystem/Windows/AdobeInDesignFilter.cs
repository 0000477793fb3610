using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Localization;

namespace GalsaZa.FileSystem.Windows
{
	/// <summary>
	/// AdobeInDesignFilter is used to hide Adobe InDesign hidden files.
	/// </summary>
	public class AdobeInDesignFilter : FileSystemFilter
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
			{StringTable.DecodedText227(), StringTable.DecodedText228()};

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
		/// Determine if this is a hidden file based on its extension.
		/// </summary>
		/// <param name="path">Path to check.</param>
		/// <returns>Returns true if the file has one of the hidden file extensions.</returns>
		private static bool IsTildeFileExtension(string? path)
		{
			var extension = Path.GetExtension(path);
			return extension.Equals(StringTable.DecodedText225(), StringComparison.InvariantCultureIgnoreCase) ||
				extension.Equals(StringTable.DecodedText226(), StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Determine if this file has a lock file based on folder content.
		/// </summary>
		/// <param name="path">Path to check.</param>
		/// <returns>Returns true if Adobe InDesign keeps a lock file for this file.</returns>
		internal static bool HasCompanionFile(string? path)
		{
			string? metaFile = GetMetaFilePath(path);
			return metaFile != null;
		}

		/// <summary>
		/// Gets metadata file.
		/// </summary>
		/// <param name="path">Target path.</param>
		/// <returns>Returns metadata file associated with a given target file.</returns>
		private static string? GetMetaFilePath(string? path)
		{
			string? indesignLockFile = null;
			// Throws when the path is null; callers pass the path of the operation.
			int sepIndex = path!.LastIndexOf(Path.DirectorySeparatorChar);
			// Paths with no folder part or no extension never have a lock file.
			if (sepIndex != -1 && !String.IsNullOrEmpty(Path.GetExtension(path)))
			{
				// Lists the whole folder on every check, so the cost grows with the folder size.
				var folderFiles = Directory.GetFiles(path.Substring(0, sepIndex))
					.Select(f => Path.GetFileName(f)).ToList();

				var fileName = Path.GetFileNameWithoutExtension(path);
				// The first match wins; the name must begin with a fixed prefix plus the file name,
				// which no letter or digit continues (so another file's longer name does not match),
				// and end with the lock extension.
				var lockName = StringTable.DecodedText270() + fileName;
				var lockFile = folderFiles.FirstOrDefault(f => f.StartsWith(lockName) && f.Length > lockName.Length && !char.IsLetterOrDigit(f[lockName.Length]) && f.EndsWith(StringTable.DecodedText225()));
				if (lockFile != null)
				{
					indesignLockFile = Path.Combine(path.Substring(0, sepIndex), lockFile);
					// Checked again since the file may be removed after the listing.
					if (File.Exists(indesignLockFile))
					{
						return indesignLockFile;
					}
				}
			}

			return null;
		}
	}
}
