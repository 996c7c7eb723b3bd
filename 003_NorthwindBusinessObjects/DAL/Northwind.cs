/*
 * Gives the Northwind tables' schemas and columns through SubSonic's DataService for one provider.
 * No value is stored here: every property read calls GetTableSchema again, and each column
 * property first fetches its table's schema.
 */
using SubSonic;
using SubSonic.TableSchema;

namespace Northwind.DAL
{
    /// <summary>
    /// Schemas of the Northwind tables, read through the "Northwind" provider that the
    /// application's config file names.
    /// </summary>
    static class Database
    {
        /// <summary>
        /// Used to look up the DataService instance, so it must name a provider the configuration
        /// holds.
        /// </summary>
        public const string ProviderName = "Northwind";

        public static Table GetSchema(string tableName)
        {
            // TableType.Table asks for a table rather than a view.
            return DataService.GetInstance(ProviderName).GetTableSchema(tableName, TableType.Table);
        }
    }

    public static class Territory
    {
        public static Table Schema
        {
            get { return Database.GetSchema("Territories"); }
        }

        /// <summary>
        /// Each column is found by name in the schema just fetched.
        /// </summary>
        public static TableColumn TerritoryIDColumn
        {
            get { return Schema.GetColumn("TerritoryID"); }
        }

        public static TableColumn TerritoryDescriptionColumn
        {
            get { return Schema.GetColumn("TerritoryDescription"); }
        }

        public static TableColumn RegionIDColumn
        {
            get { return Schema.GetColumn("RegionID"); }
        }
    }

    public static class Employee
    {
        public static Table Schema
        {
            get { return Database.GetSchema("Employees"); }
        }
    }

    public static class Region
    {
        public static Table Schema
        {
            get { return Database.GetSchema("Region"); }
        }
    }
}
