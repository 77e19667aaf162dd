/*
 * Writes an object graph to XML by recursion. Simple comparable values become text, and
 * dictionaries and other sequences become one child element per entry plus a count attribute.
 * Other objects become one child element per public property or field that passes the supplied
 * filters. WriteElement wraps every level in an element, and the localName overloads pair it with
 * SerializeValue so each value gets its own named element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Collections;
using System.ComponentModel;

namespace Weltezo.General.Utilities
{
    public static class XmlWriterExtensions
    {
        public static void WriteElement(this XmlWriter xml, string localName, Action contents)
        {
            // EncodeLocalName escapes characters not allowed in XML names, such as the backtick in
            // a generic type name like List`1.
            xml.WriteStartElement(XmlConvert.EncodeLocalName(localName));
            try
            {
                contents();
            }
            finally
            {
                // Closing the element in finally keeps start and end tags balanced even when the
                // contents throw.
                xml.WriteEndElement();
            }
        }

        //default is to serialize non-collection properties with some category, or all collection items using reflection
        public static void SerializeValue(this XmlWriter xml, object value)
        {
            // Only properties carrying CategoryAttribute, declared or inherited, are written;
            // fields are skipped because no field filter is passed.
            SerializeValue(xml, value, p => p.IsDefined(typeof(CategoryAttribute), true));
        }

        public static void SerializeValue(this XmlWriter xml, object value, Func<PropertyInfo, bool> propertyFilter = null, Func<FieldInfo, bool> fieldFilter = null)
        {
            // Checked first because string is both IComparable and IEnumerable; in any other order
            // strings would be written one character at a time. Output uses ToString, so numbers
            // and dates follow the current culture.
            if (value is IComparable)
            {
                xml.WriteString(value.ToString());
            }
            else if (value is IDictionary)
            {
                //this check needs to happen before checking IEnumerable, since IDictionary is based on the interface.
                var dictionary = (IDictionary)value;
                // The attribute is written before any child because WriteElement has just opened
                // the element, and attributes must precede content.
                xml.WriteAttributeString("count", dictionary.Count.ToString());
                foreach (DictionaryEntry item in dictionary)
                {
                    xml.WriteElement("DictionaryEntry", () =>
                    {
                        xml.SerializeValue("Key", item.Key, propertyFilter, fieldFilter);
                        xml.SerializeValue("Value", item.Value, propertyFilter, fieldFilter);
                    });
                }
            }
            else if (value is IEnumerable)
            {
                if (value is ICollection)
                {
                    var collection = (ICollection)value;
                    xml.WriteAttributeString("count", collection.Count.ToString());
                }
                foreach (var item in (IEnumerable)value)
                {
                    // Each item is named by its runtime type name, or "null" for a null item,
                    // which gets an empty element.
                    xml.SerializeValue(item?.GetType()?.Name ?? "null", item, propertyFilter, fieldFilter);
                }
            }
            else if (value != null)
            {
                // With a null property filter no properties are written at all, so an object with
                // both filters null produces an empty element.
                if (propertyFilter != null)
                {
                    // Visits only readable public properties, writing each under its own name and
                    // passing the same filters down.
                    foreach (var p in value.GetType().GetProperties().Where(p => p.CanRead && propertyFilter(p)))
                    {
                        xml.SerializeValue(p.Name, p.GetValue(value, null), propertyFilter, fieldFilter);
                    }
                }

                if (fieldFilter != null)
                {
                    // Public fields that pass the filter, each written under its own name.
                    foreach (var f in value.GetType().GetFields().Where(f => fieldFilter(f)))
                    {
                        xml.SerializeValue(f.Name, f.GetValue(value), propertyFilter, fieldFilter);
                    }
                }
            }
        }

        public static void SerializeValue(this XmlWriter xml, string localName, object value)
        {
            // This overload applies the default CategoryAttribute property filter to the value and
            // everything beneath it.
            xml.WriteElement(localName, () => xml.SerializeValue(value));
        }

        public static void SerializeValue(this XmlWriter xml, string localName, object value, Func<PropertyInfo, bool> propertyFilter = null, Func<FieldInfo, bool> fieldFilter = null)
        {
            xml.WriteElement(localName, () => xml.SerializeValue(value, propertyFilter, fieldFilter));
        }
    }
}
