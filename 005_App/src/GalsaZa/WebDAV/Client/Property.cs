using System;

namespace GalsaZa.WebDAV.Client
{
    /// <summary>
    /// Name of a WebDAV property: local name and namespace. Two names are equal when both parts are equal.
    /// </summary>
    public class PropertyName : IEquatable<PropertyName>
    {
        public string Name { get; }

        public string NamespaceUri { get; }

        public PropertyName(string name, string namespaceUri)
        {
            Name = name;
            NamespaceUri = namespaceUri;
        }

        public bool Equals(PropertyName other) => other != null && Name == other.Name && NamespaceUri == other.NamespaceUri;

        public override bool Equals(object obj) => Equals(obj as PropertyName);

        public override int GetHashCode() => HashCode.Combine(Name, NamespaceUri);
    }

    /// <summary>
    /// WebDAV property with its value as text.
    /// </summary>
    public class Property
    {
        public PropertyName Name { get; }

        public string StringValue { get; set; }

        public Property(string localName, string namespaceUri, string value)
        {
            Name = new PropertyName(localName, namespaceUri);
            StringValue = value;
        }
    }
}
