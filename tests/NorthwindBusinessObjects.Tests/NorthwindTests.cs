/*
 * Tests Northwind business objects on SQLite. The constructor rebuilds northwind.db in a temp
 * folder from DAL/Northwind.sql plus three territories and two employees, then empties
 * HttpRuntime.Cache so collections cached by an earlier test do not leak in. Test parallelization
 * is off because every test shares that folder, the DataDirectory setting and the process-wide
 * cache. Tests read rows through execute and load and compare them with territory, employee and
 * region objects, including Territory's XML form and schema.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorthwindBusinessObjects.Tests
{
    /// <summary>Each test gets a fresh database (temp file) made from the shipped DAL/Northwind.sql.</summary>
    public class NorthwindTests
    {
        /// <summary>
        /// The folder is static, so one folder serves the whole run and each constructor reuses it.
        /// </summary>
        static readonly string folder = Path.Combine(Path.GetTempPath(), "northwind-tests-" + Guid.NewGuid().ToString("N"));

        public NorthwindTests()
        {
            Directory.CreateDirectory(folder);
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            // Deleting the file first means the script below runs against a new, empty database.
            File.Delete(Path.Combine(folder, "northwind.db"));
            // The tests read region ids 2, 1 and 4 back as Western, Eastern and Southern. Fuller
            // is inserted first, so Davolio, who reports to 1, gets key 2.
            execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DAL", "Northwind.sql")) + @"
INSERT INTO Territories VALUES ('98004', 'Bellevue', 2), ('01581', 'Westboro', 1), ('30346', 'Atlanta', 4);
INSERT INTO Employees (LastName, FirstName, ReportsTo) VALUES ('Fuller', 'Andrew', NULL), ('Davolio', 'Nancy', 1);");
            // The keys are copied to a list before removal so the cache is not changed while it is
            // being enumerated.
            foreach (string key in HttpRuntime.Cache.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList())
                HttpRuntime.Cache.Remove(key);
        }

        /// <summary>
        /// Opens a new connection on the Northwind provider's connection string on each call and
        /// loads any result into a DataTable; statements that return no rows give an empty table.
        /// </summary>
        static DataTable execute(string sql)
        {
            using (SqliteConnection connection = new SqliteConnection(SubSonic.DataService.GetInstance("Northwind").ConnectionString))
            {
                connection.Open();
                DataTable table = new DataTable();
                using (IDataReader reader = new SqliteCommand(sql, connection).ExecuteReader()) table.Load(reader);
                return table;
            }
        }

        static Territory load(string id)
        {
            Territory territory = new Territory();
            // Rows[0] throws when no territory has that id.
            territory.Load(execute("SELECT * FROM Territories WHERE TerritoryID = '" + id + "'").Rows[0]);
            return territory;
        }

        [Fact]
        public void A_territory_from_the_database_gives_its_id_description_and_region()
        {
            Territory territory = load("98004");
            Assert.Equal(98004, territory.Id);
            Assert.Equal("Bellevue", territory.Description);
            Assert.Equal(Region.Western, territory.Region);
        }

        [Fact]
        public void TerritoryCollection_LoadAll_lists_every_territory()
        {
            TerritoryCollection territories = new TerritoryCollection().LoadAll();
            Assert.Equal(new[] { "Atlanta", "Bellevue", "Westboro" }, territories.Select(t => t.Description).OrderBy(d => d));
            Assert.Equal(Region.Southern, territories.Single(t => t.Id == 30346).Region);
        }

        [Fact]
        public void A_territory_serializes_in_the_default_namespace_reads_back_and_exports_its_schema()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Territory));
            StringWriter xml = new StringWriter();
            serializer.Serialize(xml, load("01581"));

            XElement root = XElement.Parse(xml.ToString());
            XNamespace ns = Namespaces.Default;
            Assert.Equal(new[] { ns + "Id", ns + "Decription", ns + "Region" }, root.Elements().Select(e => e.Name));
            Assert.Equal("Eastern", (string)root.Element(ns + "Region"));

            Territory copy = (Territory)serializer.Deserialize(new StringReader(xml.ToString()));
            // The Id read from '01581' is the number 1581, and the deserialized copy carries all
            // three values back.
            Assert.Equal(new object[] { 1581, "Westboro", Region.Eastern }, new object[] { copy.Id, copy.Description, copy.Region });

            XmlSchemas schemas = new XmlSchemas();
            new XmlSchemaExporter(schemas).ExportTypeMapping(new XmlReflectionImporter().ImportTypeMapping(typeof(Territory)));
            System.Xml.XmlQualifiedName typeName = new System.Xml.XmlQualifiedName("Territory", Namespaces.Default);
            // The exported Territory element is typed by the Territory type in Namespaces.Default.
            Assert.Equal(typeName, schemas.SelectMany(x => x.Items.OfType<XmlSchemaElement>()).Single(e => e.Name == "Territory").SchemaTypeName);

            XmlSchemaSet provided = new XmlSchemaSet();
            // ProvideSchema adds the type to the set and returns the same qualified name; after
            // Compile, its sequence lists the elements in serialized order.
            Assert.Equal(typeName, Territory.ProvideSchema(provided));
            provided.Compile();
            XmlSchemaComplexType type = (XmlSchemaComplexType)provided.GlobalTypes[typeName];
            Assert.Equal(new[] { "Id", "Decription", "Region" }, ((XmlSchemaSequence)type.Particle).Items.Cast<XmlSchemaElement>().Select(e => e.Name));
        }

        [Fact]
        public void EmployeeCollection_loads_the_employees_and_an_employee_loads_from_its_row()
        {
            Assert.Equal(2, new EmployeeCollection().LoadAll().Count);

            Employee employee = new Employee();
            employee.Load(execute("SELECT * FROM Employees WHERE LastName = 'Davolio'").Rows[0]);
            Assert.True(employee.IsLoaded);
            // The key comes back as the long value 2, while ReportsTo converts to int.
            Assert.Equal(2L, employee.GetPrimaryKeyValue());
            Assert.Equal(1, employee.GetColumnValue<int>("ReportsTo"));
        }

        [Fact]
        public void RegionCollection_loads_the_regions_from_the_region_table()
        {
            // string.Join uses each region's text, in the order LoadAll returns them.
            Assert.Equal("Eastern Western Northern Southern", string.Join(" ", new RegionCollection().LoadAll()));
        }
    }
}
