using System;
using System.Collections.Generic;
using System.Xml;
using System.Threading.Tasks;

using GalsaZa.WebDAV.Client;
using App.Strings;

namespace App.Versioning
{
    /// <summary>
    /// Represents a &lt;response&gt; XML element. This element is used by Multistatus XML element to store response to a WebDAV HTTP request.
    /// </summary>
    public class ResponseEntry : IChangedItem
    {
        public readonly string Href;

        /// <summary>
        /// Resource HTTP status. Corresponds to &lt;status&gt; XML element within &lt;response&gt;.
        /// </summary>
        public readonly HttpStatus Status;

        /// <summary>
        /// Item properties. Corresponds to &lt;propstat&gt; XML elements within &lt;response&gt;
        /// </summary>
        public readonly ItemInfo[] PropStats;

        private string hrefText;

        private Uri location;

        /// <summary>
        /// Construction goes only through ReadResponse.
        /// </summary>
        private ResponseEntry(string href, HttpStatus? status, ItemInfo[] propStats)
        {
            this.Href = href;

            // When the reply has no status element, Status keeps the default value of HttpStatus.
            if (status != null)
            {
                this.Status = (HttpStatus)status;
            }
            this.PropStats = propStats;
        }

        /// <summary>
        /// For internal use only. Parses a &lt;response&gt; XML element.
        /// </summary>
        /// <param name="xmlReader">A <see cref="XmlReader"/> instance positioned at &lt;response&gt; XML element.</param>
        /// <param name="baseUri">Uri to which the HTTP request was sent to.</param>
        /// <param name="strict">Passed to the parser of each &lt;propstat&gt; element.</param>
        /// <param name="fixHrefPrefix">Replaces the scheme prefix of hrefs returned by the server.</param>
        /// <returns>Returns a <see cref="ResponseEntry"/> object.</returns>
        public static async Task<ResponseEntry> ReadResponse(XmlReader xmlReader, Uri baseUri, bool strict, bool fixHrefPrefix)
        {
            HttpStatus? status = null;
            List<ItemInfo> propStats = new List<ItemInfo>();
            Uri href = null;
            string description = null;
            string href_str = null;

            xmlReader.MoveToContent();
            while (await xmlReader.ReadAsync())
            {
                // Only elements in the one expected namespace are read; elements from any other
                // namespace are skipped along with their text.
                if (xmlReader.NodeType == XmlNodeType.Element && String.Compare(xmlReader.NamespaceURI, StringTable.GetString55(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Names are lowered so matching does not depend on the case the server used.
                    string localName = xmlReader.LocalName.ToLower();
                    if (localName == StringTable.GetString45())
                    {
                        string readHref = xmlReader.ReadString();
                        // The prefix is swapped only when the caller asks for it and the request
                        // scheme matches, so hrefs of other schemes are resolved unchanged.
                        if (fixHrefPrefix && baseUri.Scheme == StringTable.GetString224() && readHref.StartsWith(StringTable.GetString225()))
                        {
                            readHref = readHref.Replace(StringTable.GetString225(), StringTable.GetString226());
                        }
                        href_str = readHref;
                        // A relative href is resolved against the request URI; an absolute one
                        // replaces it.
                        href = new Uri(baseUri, readHref);
                    }
                    else if (localName == StringTable.GetString219())
                    {
                        description = xmlReader.ReadString();
                    }
                    else if (localName == StringTable.GetString24())
                    {
                        status = HttpStatus.Parse(xmlReader.ReadString());
                    }
                    else if (localName == StringTable.GetString223())
                    {
                        // The subtree reader confines property group parsing to this element, so
                        // the outer loop resumes after it.
                        using (XmlReader propStatReader = xmlReader.ReadSubtree())
                        {
                            propStats.Add(await ItemInfo.ParseAsync(propStatReader, strict));
                        }
                    }
                }
            }

            bool isResource = false;
            // Every group is checked, so one matching group is enough regardless of order.
            foreach (ItemInfo propStat in propStats)
            {
                if (propStat.GetStatus() == HttpStatus.OK && propStat.GetItemType() == ItemType.File)
                {
                    isResource = true;
                }
            }

            //A file must not keep a trailing slash in its location.
            ResponseEntry mresp = new ResponseEntry(href_str, status, propStats.ToArray());
            mresp.hrefText = href_str;
            mresp.location = href;
            // An entry counts as a file when any property group with an OK status reports a
            // resource type; a null href here would throw.
            if (isResource && mresp.hrefText.EndsWith(StringTable.GetString190()))
            {
                // The href string is trimmed and resolved again rather than the resolved Uri
                // edited, so the fixed prefix and the base URI are applied the same way as above.
                mresp.location = new Uri(baseUri, mresp.hrefText.TrimEnd('/'));
            }

            return mresp;
        }

        /// <summary>
        /// Location of the item resolved against the request URI.
        /// </summary>
        public Uri GetLocation()
        {
            // Null when the reply held no href element.
            return location;
        }
    }
}
