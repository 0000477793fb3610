/*
 * Builds an ItemInfo by walking an XmlReader over one PROPFIND result. ParseAsync is the only code
 * that fills the object, through private setters that each store into one backing field. Elements
 * in the namespace from StringTable.GetString55 supply the href and the status. A properties
 * container is read child by child through nested subtree readers. Properties that ParseAsync
 * recognises go into typed fields. All other properties are collected into PropertiesByName and
 * into the array returned by GetProperties. Callers only read the result through the public
 * getters.
 */
using GalsaZa.WebDAV.Client;
using App.Strings;

namespace App.Versioning
{
    /// <summary>
    /// WebDAV PROPFIND request result containing item list on a single path.
    /// </summary>
    public class ItemInfo
    {
        /// <summary>
        /// Gets item properties dictionary.
        /// </summary>
        public readonly System.Collections.Generic.Dictionary<PropertyName, Property> PropertiesByName = new System.Collections.Generic.Dictionary<PropertyName, Property>();

        /// <summary>
        /// Assigned only once, at the end of ParseAsync. It holds the generic properties in
        /// document order, duplicates included, and no typed ones.
        /// </summary>
        private Property[] _properties;
        private string _path;
        private HttpStatus _status;
        private ItemType _itemType;

        private string _displayName;
        private System.DateTime _creationdate;
        private System.DateTime _lastModified;
        private string contentType;
        private long contentLength;
        /// <summary>
        /// Lets callers tell a missing or empty length from a real zero, since contentLength is 0
        /// in both cases.
        /// </summary>
        private bool hasContentLength;
        private string _versionName;
        private string _etag;
        /// <summary>
        /// Set to -1 when the property is present but empty. If the property never appears, the
        /// field keeps its default of 0.
        /// </summary>
        private long _quotaAvailableBytes;
        private long _quotaUsedBytes;

        /// <summary>
        /// Returns PROPFIND result as an array of properties.
        /// </summary>
        public Property[] GetProperties() => _properties;

        private void SetProperties(Property[] value) => _properties = value;

        /// <summary>
        ///  Returns the Path of the item returned with the PROPFIND request.
        /// </summary>
        public string GetHref() => _path;

        private void SetHref(string value) => _path = value;

        /// <summary>
        ///  Returns the status code returned with the PROPFIND request.
        /// </summary>
        public HttpStatus GetStatus() => _status;

        private void SetStatus(HttpStatus value) => _status = value;

        /// <summary>
        /// Returns WebDAV item type: files or folder.
        /// </summary>
        public ItemType GetItemType() => _itemType;

        private void SetItemType(ItemType value) => _itemType = value;

        /// <summary>
        /// Returns the display name of a file or folder.
        /// </summary>
        public string GetDisplayName() => _displayName;

        private void SetDisplayName(string value) => _displayName = value;

        /// <summary>
        /// Returns the date and time when the file or folder was created.
        /// </summary>
        public System.DateTime GetCreationDate() => _creationdate;

        private void SetCreationDate(System.DateTime value) => _creationdate = value;

        /// <summary>
        /// Returns the date and time when the file or folder was last modified.
        /// </summary>
        public System.DateTime GetLastModified() => _lastModified;

        private void SetLastModified(System.DateTime value) => _lastModified = value;

        /// <summary>
        /// Returns the MIME type of the file or folder.
        /// </summary>
        public string GetContentType() => contentType;

        private void SetContentType(string value) => contentType = value;

        /// <summary>
        /// Returns the size of the file.
        /// </summary>
        public long GetContentLength() => contentLength;

        private void SetContentLength(long value) => contentLength = value;

        /// <summary>
        /// Returns if the server reported a content length for the item.
        /// </summary>
        public bool GetHasContentLength() => hasContentLength;

        private void SetHasContentLength(bool value) => hasContentLength = value;

        /// <summary>
        /// Returns the version name of the item.
        /// </summary>
        public string GetVersionName() => _versionName;

        private void SetVersionName(string value) => _versionName = value;

        /// <summary>
        /// Returns the ETag of the file or folder.
        /// </summary>
        public string GetEtag() => _etag;

        private void SetEtag(string value) => _etag = value;

        /// <summary>
        /// Returns the number of available bytes, or -1 if not reported.
        /// </summary>
        public long GetQuotaAvailableBytes() => _quotaAvailableBytes;

        private void SetQuotaAvailableBytes(long value) => _quotaAvailableBytes = value;

        /// <summary>
        /// Returns the number of used bytes, or -1 if not reported.
        /// </summary>
        public long GetQuotaUsedBytes() => _quotaUsedBytes;

        private void SetQuotaUsedBytes(long value) => _quotaUsedBytes = value;

        /// <summary>
        /// Parses the XML response received from the WebDAV server.
        /// </summary>
        /// <param name="reader"><see cref="System.Xml.XmlReader"/> to parse.</param>
        /// <param name="ignoreNamespace">If true, all properties are stored as generic properties.</param>
        /// <returns>Returns <see cref="ItemInfo"/></returns>
        public static async System.Threading.Tasks.Task<ItemInfo> ParseAsync(System.Xml.XmlReader reader, bool ignoreNamespace)
        {
            // The instance and the list are filled as the reader advances. The array is only
            // attached once the whole input has been read.
            ItemInfo propFind = new ItemInfo();
            System.Collections.Generic.List<Property> properties = new System.Collections.Generic.List<Property>();

            await reader.MoveToContentAsync();
            while (await reader.ReadAsync())
            {
                // The namespace test here ignores case, while the property-level test further down
                // uses exact ==. A namespace differing only in case passes here but falls to
                // generic handling there.
                if (reader.NodeType == System.Xml.XmlNodeType.Element && string.Compare(reader.NamespaceURI, StringTable.GetString55(), System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Lowercased so that element names match regardless of case. The outer loop
                    // visits elements at any depth, so a later matching element overwrites an
                    // earlier href or status.
                    string elementName = reader.LocalName.ToLower();
                    if (elementName == StringTable.GetString45())
                    {
                        propFind.SetHref(reader.ReadString());
                    }
                    else if (elementName == StringTable.GetString24())
                    {
                        // HttpStatus.Parse receives the raw element text. Any failure it raises
                        // propagates out of ParseAsync, and no partial result is returned.
                        propFind.SetStatus(HttpStatus.Parse(reader.ReadString()));
                    }
                    else if (elementName == StringTable.GetString220())
                    {
                        // A subtree reader confines the loop to the properties container.
                        // Disposing it leaves the outer reader on the container's end element, so
                        // the outer loop resumes after it.
                        using (System.Xml.XmlReader propsReader = reader.ReadSubtree())
                        {
                            propsReader.MoveToContent();
                            while (await propsReader.ReadAsync())
                            {
                                // Only element nodes start a property. Text and whitespace between
                                // them are skipped.
                                if (propsReader.NodeType != System.Xml.XmlNodeType.Element)
                                {
                                    continue;
                                }
                                Property property;
                                // Each property gets its own subtree reader. When it is disposed,
                                // propsReader sits on the property's end tag, so nested child
                                // elements are never treated as separate properties.
                                using (System.Xml.XmlReader propReader = propsReader.ReadSubtree())
                                {
                                    propReader.MoveToContent();
                                    // With ignoreNamespace set, this whole block is bypassed, and
                                    // even recognised names are stored as generic Property
                                    // objects.
                                    if (!ignoreNamespace && propReader.NamespaceURI == StringTable.GetString55())
                                    {
                                        string davName = propReader.LocalName.ToLower();
                                        if (davName == StringTable.GetString173())
                                        {
                                            propFind.SetDisplayName(propReader.ReadString().Trim());
                                            // Each continue inside the using still disposes
                                            // propReader. It also skips both PropertiesByName and
                                            // properties.Add, so typed values never show up in
                                            // GetProperties.
                                            continue;
                                        }
                                        else if (davName == StringTable.GetString171())
                                        {
                                            // We are expecting RFC 3339 string.
                                            string creationDate = propReader.ReadString();
                                            // An empty value yields DateTime.MinValue. Non-empty
                                            // text goes to DateTime.Parse with the current
                                            // culture, and unparseable text throws FormatException
                                            // out of ParseAsync.
                                            propFind.SetCreationDate(string.IsNullOrEmpty(creationDate) ? System.DateTime.MinValue : System.DateTime.Parse(creationDate));
                                            continue;
                                        }
                                        else if (davName == StringTable.GetString177())
                                        {
                                            // We are expecting RFC 1123 string.
                                            string lastModified = propReader.ReadString();
                                            propFind.SetLastModified(string.IsNullOrEmpty(lastModified) ? System.DateTime.MinValue : System.DateTime.Parse(lastModified));
                                            continue;
                                        }
                                        else if (davName == StringTable.GetString174())
                                        {
                                            string contentLength = propReader.ReadString();
                                            // For example, "1024" sets 1024 and the flag true. An
                                            // empty value sets 0 and false. Non-numeric text makes
                                            // long.Parse throw.
                                            propFind.SetContentLength(string.IsNullOrEmpty(contentLength) ? 0 : long.Parse(contentLength));
                                            propFind.SetHasContentLength(!string.IsNullOrEmpty(contentLength));
                                            continue;
                                        }
                                        else if (davName == StringTable.GetString175())
                                        {
                                            propFind.SetContentType(propReader.ReadString());
                                            continue;
                                        }
                                        else if (davName == StringTable.GetString182())
                                        {
                                            using (System.Xml.XmlReader typeReader = propReader.ReadSubtree())
                                            {
                                                typeReader.MoveToContent();
                                                // Advances to the first child element inside the
                                                // type property and stops there. Only that first
                                                // child decides the item type.
                                                while (await typeReader.ReadAsync() && typeReader.NodeType != System.Xml.XmlNodeType.Element)
                                                {
                                                }
                                                // Compared without lowercasing, so case must match
                                                // the table strings exactly. Any other child name,
                                                // or no child at all, leaves the item as a File.
                                                if (typeReader.LocalName == StringTable.GetString221())
                                                {
                                                    propFind.SetItemType(ItemType.Folder);
                                                }
                                                else if (typeReader.LocalName == StringTable.GetString186())
                                                {
                                                    propFind.SetItemType(ItemType.VersionHistory);
                                                }
                                                else
                                                {
                                                    propFind.SetItemType(ItemType.File);
                                                }
                                            }
                                            continue;
                                        }
                                        else if (davName == StringTable.GetString187())
                                        {
                                            propFind.SetVersionName(propReader.ReadString().Trim());
                                            continue;
                                        }
                                        else if (davName == StringTable.GetString176())
                                        {
                                            propFind.SetEtag(propReader.ReadString().Trim());
                                            continue;
                                        }
                                        else if (davName == StringTable.GetString179())
                                        {
                                            string quotaAvailable = propReader.ReadString();
                                            // "5000" stores 5000, and an empty value stores -1.
                                            // Text that is not a number makes long.Parse throw.
                                            propFind.SetQuotaAvailableBytes(string.IsNullOrEmpty(quotaAvailable) ? -1 : long.Parse(quotaAvailable));
                                            continue;
                                        }
                                        else if (davName == StringTable.GetString180())
                                        {
                                            string quotaUsed = propReader.ReadString();
                                            propFind.SetQuotaUsedBytes(string.IsNullOrEmpty(quotaUsed) ? -1 : long.Parse(quotaUsed));
                                            continue;
                                        }
                                    }

                                    // This point is reached for properties in other namespaces,
                                    // unrecognised names in the main namespace, and every property
                                    // when ignoreNamespace is true.
                                    string propName = propReader.LocalName.ToLower();
                                    // Properties with these names keep their inner markup through
                                    // ReadInnerXml. Every other property keeps only its trimmed
                                    // text content.
                                    if (propName == StringTable.GetString188()
                                        || propName == StringTable.GetString183()
                                        || propName == StringTable.GetString186()
                                        || propName == StringTable.GetString181()
                                        || propName == StringTable.GetString166()
                                        || propName == StringTable.GetString169()
                                        || propName == StringTable.GetString184()
                                        || propName == StringTable.GetString178()
                                        || propName == StringTable.GetString185()
                                        || propName == StringTable.GetString222())
                                    {
                                        property = new Property(propReader.LocalName, propReader.NamespaceURI, propReader.ReadInnerXml());
                                    }
                                    else
                                    {
                                        property = new Property(propReader.LocalName, propReader.NamespaceURI, propReader.ReadString().Trim());
                                    }

                                    // The first property with a given name stays in the
                                    // dictionary. Later ones only extend its StringValue.
                                    if (!propFind.PropertiesByName.ContainsKey(property.Name))
                                    {
                                        propFind.PropertiesByName.Add(property.Name, property);
                                    }
                                    else
                                    {
                                        // The stored object is mutated in place. If the first
                                        // value is "a" and a later one "b", the dictionary entry
                                        // reads "ab", and the earlier element in the properties
                                        // array, being the same object, also reads "ab".
                                        propFind.PropertiesByName[property.Name].StringValue = propFind.PropertiesByName[property.Name].StringValue + property.StringValue;
                                    }
                                }

                                // Runs for every generic property, duplicates included, so the
                                // array can hold more entries than PropertiesByName.
                                properties.Add(property);
                            }
                        }
                    }
                }
            }
            // An input with no generic properties still produces an empty array, not null.
            propFind.SetProperties(properties.ToArray());
            return propFind;
        }
    }
}
