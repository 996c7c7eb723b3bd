// Stand-in for SubSonic 2's table schema types (SubSonic.TableSchema is a namespace here), written
// from Catalyst's and Northwind's calls. SqliteDataProvider fills them from the database.
using System;
using System.Collections.Generic;
using System.Data;

namespace SubSonic.TableSchema
{
    public class Table
    {
        public Table(string tableName, TableType tableType, DataProvider provider)
        {
            TableName = tableName;
            TableType = tableType;
            Provider = provider;
            Columns = new List<TableColumn>();
            PrimaryKeyTables = new List<PrimaryKeyTable>();
            ForeignKeys = new List<ForeignKeyTable>();
        }

        public string TableName { get; private set; }
        public TableType TableType { get; private set; }
        public DataProvider Provider { get; private set; }
        public List<TableColumn> Columns { get; private set; }
        /// <summary>Tables whose foreign keys reference this one.</summary>
        public List<PrimaryKeyTable> PrimaryKeyTables { get; private set; }
        /// <summary>Tables this one references.</summary>
        public List<ForeignKeyTable> ForeignKeys { get; private set; }

        /// <summary>The first key column, or null.</summary>
        public TableColumn PrimaryKey
        {
            get { return Columns.Find(c => c.IsPrimaryKey); }
        }

        /// <summary>Case-insensitive; null when the table has no such column.</summary>
        public TableColumn GetColumn(string columnName)
        {
            return Columns.Find(c => string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class TableColumn
    {
        public string ColumnName { get; set; }
        public DbType DataType { get; set; }
        public bool IsPrimaryKey { get; set; }
        /// <summary>The database gives the value on insert.</summary>
        public bool AutoIncrement { get; set; }
    }

    /// <summary>A table that references this one: Name is that table, ColumnName its foreign key column.</summary>
    public class PrimaryKeyTable
    {
        public string Name { get { return TableName; } }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public TableType TableType { get; set; }
        public DataProvider Provider { get; set; }
    }

    /// <summary>A table this one references: ColumnName is the local column, PrimaryColumnName the other table's key.</summary>
    public class ForeignKeyTable
    {
        public string Name { get { return TableName; } }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string PrimaryColumnName { get; set; }
        public TableType TableType { get; set; }
        public DataProvider Provider { get; set; }
    }

    public class TableColumnSetting
    {
        public string ColumnName { get; set; }
        public object CurrentValue { get; set; }
    }

    /// <summary>Column values of a record; names match case-insensitively.</summary>
    public class TableColumnSettingCollection : List<TableColumnSetting>
    {
        public TableColumnSetting Find(string columnName)
        {
            return Find(s => string.Equals(s.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));
        }

        public void SetValue(string columnName, object value)
        {
            TableColumnSetting setting = Find(columnName);
            if (setting == null)
                Add(setting = new TableColumnSetting { ColumnName = columnName });
            setting.CurrentValue = value;
        }
    }
}

namespace SubSonic.Schema
{
    /// <summary>Catalyst imports this namespace and uses nothing of it.</summary>
    public static class SchemaNamespace { }
}

namespace SubSonic.Sugar
{
    /// <summary>Catalyst imports this namespace and uses nothing of it.</summary>
    public static class SugarNamespace { }
}
