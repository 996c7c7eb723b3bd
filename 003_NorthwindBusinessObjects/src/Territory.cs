/*
 * Exposes a read-only territory whose id, description and region come from named data mappings
 * onto Northwind territory columns. GetMappings registers each mapping with its value type, and
 * each property reads it back through GetObjectValue with the same MappingNames key, so a key and
 * its type must agree in both places. XML reading, writing and schema generation are all handed to
 * Catalyst's generic serializer under the default namespace.
 */
using Catalyst;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using Catalyst.Xml.Serialization;
using SubSonic.TableSchema;

namespace NorthwindBusinessObjects
{
    [XmlSchemaProvider("ProvideSchema")]
    public class Territory : BusinessObject<Territory>, IXmlSerializable
    {
        #region MappingNames

        public struct MappingNames
        {
            public const string Id = "Id";
            public const string Decription = "Decription";
            public const string Region = "Region";
        }

        #endregion

        public override MappingList GetMappings()
        {
            MappingList list = new MappingList();

            list.Add<int>(new DataMapping(MappingNames.Id, Northwind.DAL.Territory.TerritoryIDColumn));
            list.Add<string>(new DataMapping(MappingNames.Decription, Northwind.DAL.Territory.TerritoryDescriptionColumn));
            // Region is registered with the enum type over the region id column, so the Region
            // property reads that column as a Region value.
            list.Add<Region>(new DataMapping(MappingNames.Region, Northwind.DAL.Territory.RegionIDColumn));

            return list;
        }

        public override Table GetTableSchema()
        {
            return Northwind.DAL.Territory.Schema;
        }

        #region Properties

        public int Id
        {
            get { return base.GetObjectValue<int>(MappingNames.Id); }
        }

        public string Description
        {
            get { return base.GetObjectValue<string>(MappingNames.Decription); }            
        }

        public Region Region
        {
            get { return base.GetObjectValue<Region>(MappingNames.Region); }
        }

        #endregion

        #region IXmlSerializable

        public static XmlQualifiedName ProvideSchema(XmlSchemaSet SchemaSet)
        {
            return XmlSerializer<Territory>.ProvideSchema(SchemaSet, Namespaces.Default);
        }

        /// <summary>
        /// Returns null because the XmlSchemaProvider attribute makes XmlSerializer call
        /// ProvideSchema instead of this method.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer<Territory>.Deserialize(reader, this);
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer<Territory>.Serialize(writer, this);
        }

        #endregion
    }
}
