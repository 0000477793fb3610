/*
 * Parses a multi-status XML body into a result holding response entries, a description and a sync
 * token. The string overload wraps the text in a reader and passes it to the TextReader overload,
 * which scans elements in one namespace and hands each matching subtree to
 * ResponseEntry.ReadResponse. Entries with an insufficient-storage status are left out of the list
 * and only set a flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Threading.Tasks;
using App.Strings;
using App.Versioning;
using GalsaZa.WebDAV.Client;

namespace App.Responses
{
	internal class MultiStatusResult: ResponseBase
	{

		public readonly string SyncToken;
		public readonly bool HasInsufficientStorage;

		private MultiStatusResult(string description, ICollection<ResponseEntry> responses, string syncToken, bool hasInsufficientStorage)
			: base(description, responses)
		{
			this.SyncToken = syncToken;
			this.HasInsufficientStorage = hasInsufficientStorage;
		}

		public static Task<MultiStatusResult> LoadAsync(string text, Uri baseUri)
		{
			// Both namespace handling and href-prefix correction are turned off here.
			return MultiStatusResult.LoadAsync(text, baseUri, false, false);
		}

		public static async Task<MultiStatusResult> LoadAsync(string text, Uri baseUri, bool ignoreNamespace, bool fixHrefPrefix)
		{
			StringReader reader = new StringReader(text);

			try
			{
				return await MultiStatusResult.LoadAsync(reader, baseUri, ignoreNamespace, fixHrefPrefix);
			}
			finally
			{
				// The reader is disposed only after the awaited parse completes, including when it
				// throws.
				reader.Dispose();
			}
		}

		public static async Task<MultiStatusResult> LoadAsync(TextReader textReader, Uri baseUri, bool ignoreNamespace, bool fixHrefPrefix)
		{
			string description = null;
			string syncToken = null;
			bool insufficientStorage = false;
			ICollection<ResponseEntry> responses = new Collection<ResponseEntry>();
			XmlReader reader = XmlReader.Create(textReader, ParserSettings.ReaderSettings);
			using (reader)
			{
				reader.MoveToContent();
				while (await reader.ReadAsync())
				{
					// The namespace is compared case-insensitively. Elements in any other
					// namespace are skipped.
					if (reader.NodeType == XmlNodeType.Element && string.Compare(reader.NamespaceURI, StringTable.GetString55(), StringComparison.OrdinalIgnoreCase) == 0)
					{
						// Lowercasing makes the local-name matches below case-insensitive.
						string name = reader.LocalName.ToLower();
						if (name == StringTable.GetString266())
						{
							// The subtree keeps the entry parser inside this element, and
							// disposing it moves the outer reader past it.
							using (XmlReader subtree = reader.ReadSubtree())
							{
								ResponseEntry entry = await ResponseEntry.ReadResponse(subtree, baseUri, ignoreNamespace, fixHrefPrefix);
								if (entry.Status == HttpStatus.InsufficientStorage)
								{
									insufficientStorage = true;
								}
								else
								{
									responses.Add(entry);
								}
							}
						}
						else if (name == StringTable.GetString219())
						{
							description = reader.ReadString();
						}
						else if (name == StringTable.GetString308())
						{
							// If the element occurs more than once, the last value wins.
							syncToken = reader.ReadString();
						}
					}
				}
			}
			return new MultiStatusResult(description, responses, syncToken, insufficientStorage);
		}

	}
}
