/*
 * Orders XML nodes by namespace URI and then by local name, both compared ordinally, and throws
 * ArgumentException if either argument is null or is not an XmlNode.
 */
using System;
using System.Collections;
using System.Xml;

namespace BraneTec.Common.core.license.xml;

internal sealed class AttributeSortOrder : IComparer
    {
        internal AttributeSortOrder()
        {
        }

        public int Compare(object? a, object? b)
        {
            var firstNode = a as XmlNode;
            var secondNode = b as XmlNode;
            if (firstNode == null || secondNode == null)
                throw new ArgumentException();

            int compareNamespaceURI =
                string.CompareOrdinal(firstNode.NamespaceURI, secondNode.NamespaceURI);
            // Ordinal comparison goes by character code, so an uppercase "Z" sorts before a
            // lowercase "a".
            return compareNamespaceURI != 0 ? compareNamespaceURI : string.CompareOrdinal(firstNode.LocalName, secondNode.LocalName);
        }
    }
