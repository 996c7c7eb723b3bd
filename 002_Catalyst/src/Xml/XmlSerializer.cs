using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;

namespace Catalyst.Xml.Serialization
{
    /// <summary>
    /// Writes and reads a business object as one element per mapping, in the namespace that
    /// ProvideSchema was given for T (System.Xml's XmlSerializer asks for the schema first).
    /// Relation mappings are left out.
    /// </summary>
    public static class XmlSerializer<T> where T : BusinessObject<T>, new()
    {
        static string ns = string.Empty;

        /// <summary>
        /// Adds a schema with a complex type named after T holding an optional element per data
        /// mapping, and returns that type's name.
        /// </summary>
        public static XmlQualifiedName ProvideSchema(XmlSchemaSet SchemaSet, string Namespace)
        {
            ns = Namespace;
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            foreach (KeyValuePair<string, Mapping> mapping in new T().GetMappings())
            {
                if (mapping.Value is DataRelationMapping) continue;
                XmlSchemaElement element = new XmlSchemaElement();
                element.Name = mapping.Key;
                element.MinOccurs = 0;
                element.SchemaTypeName = new XmlQualifiedName(getXmlType(mapping.Value.Type), XmlSchema.Namespace);
                sequence.Items.Add(element);
            }

            XmlSchemaComplexType type = new XmlSchemaComplexType();
            type.Name = typeof(T).Name;
            type.Particle = sequence;

            XmlSchema schema = new XmlSchema();
            schema.TargetNamespace = Namespace;
            schema.ElementFormDefault = XmlSchemaForm.Qualified;
            schema.Items.Add(type);
            SchemaSet.Add(schema);

            return new XmlQualifiedName(type.Name, Namespace);
        }

        /// <summary>
        /// Writes each mapped value that is not null.
        /// </summary>
        public static void Serialize(XmlWriter Writer, T Obj)
        {
            foreach (KeyValuePair<string, Mapping> mapping in Obj.GetMappings())
            {
                if (mapping.Value is DataRelationMapping) continue;
                object value = Obj.GetObjectValue(mapping.Key);
                if (value != null)
                {
                    Writer.WriteElementString(mapping.Key, ns, toXml(value));
                }
            }
        }

        /// <summary>
        /// Reads the elements Serialize wrote into Target through SetValue; the reader stands on
        /// Target's element and is left after it.
        /// </summary>
        public static void Deserialize(XmlReader Reader, T Target)
        {
            MappingList mappings = Target.GetMappings();
            bool isEmpty = Reader.IsEmptyElement;
            Reader.ReadStartElement();
            if (isEmpty) return;

            while (Reader.MoveToContent() == XmlNodeType.Element)
            {
                string name = Reader.LocalName;
                string text = Reader.ReadElementContentAsString();
                Mapping mapping;
                if (mappings.TryGetValue(name, out mapping))
                {
                    Target.SetValue(name, fromXml(text, mapping.Type));
                }
            }
            Reader.ReadEndElement();
        }

        static string getXmlType(Type type)
        {
            if (type.IsEnum) return "string";
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return "boolean";
                case TypeCode.Int16: return "short";
                case TypeCode.Int32: return "int";
                case TypeCode.Int64: return "long";
                case TypeCode.Decimal: return "decimal";
                case TypeCode.Double: return "double";
                case TypeCode.DateTime: return "dateTime";
                default: return "string";
            }
        }

        static string toXml(object value)
        {
            if (value is bool) return XmlConvert.ToString((bool)value);
            if (value is DateTime) return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            if (value is IFormattable && !(value is Enum)) return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }

        static object fromXml(string text, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(bool)) return XmlConvert.ToBoolean(text);
            if (type == typeof(DateTime)) return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            if (type == typeof(object)) return text;
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
