// Stand-in for SubSonic 2's DataService and DataProvider, written from Catalyst's calls. Each
// connection string of the config file whose providerName is Mono.Data.Sqlite is a named provider;
// schemas (columns, keys, foreign keys, referencing tables) are read from the SQLite database.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;
using SubSonic.TableSchema;

namespace SubSonic
{
    public enum TableType
    {
        Table,
        View
    }

    public static class DataService
    {
        static readonly Dictionary<string, DataProvider> providers = loadProviders();

        /// <summary>
        /// Providers come only from connection strings here and are named after them; SubSonic 2
        /// builds its providers from the list in its SubSonicService configuration section.
        /// </summary>
        static Dictionary<string, DataProvider> loadProviders()
        {
            Dictionary<string, DataProvider> result = new Dictionary<string, DataProvider>(StringComparer.OrdinalIgnoreCase);
            foreach (ConnectionStringSettings settings in ConfigurationManager.ConnectionStrings)
            {
                if (settings.ProviderName == "Mono.Data.Sqlite")
                    result[settings.Name] = new SqliteDataProvider(settings.Name, settings.ConnectionString);
            }
            return result;
        }

        public static Dictionary<string, DataProvider> Providers
        {
            get { return providers; }
        }

        public static DataProvider GetInstance(string providerName)
        {
            return providers[providerName];
        }
    }

    public abstract class DataProvider
    {
        readonly Dictionary<string, Table> schemas = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

        protected DataProvider(string name, string connectionString)
        {
            Name = name;
            ConnectionString = connectionString;
        }

        public string Name { get; private set; }
        public string ConnectionString { get; private set; }

        public abstract DbConnection CreateConnection();
        public abstract string[] GetTableNameList();
        public abstract string[] GetViewNameList();
        protected abstract Table ReadTableSchema(string tableName, TableType tableType);

        /// <summary>Read once per name, then kept.</summary>
        public Table GetTableSchema(string tableName, TableType tableType)
        {
            lock (schemas)
            {
                Table table;
                if (!schemas.TryGetValue(tableName, out table))
                    schemas[tableName] = table = ReadTableSchema(tableName, tableType);
                return table;
            }
        }

        public void AddSchema(string tableName, Table schema)
        {
            lock (schemas) schemas[tableName] = schema;
        }

        DbCommand createCommand(DbConnection connection, QueryCommand queryCommand)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = queryCommand.CommandSql;
            foreach (QueryParameter parameter in queryCommand.Parameters)
            {
                DbParameter dbParameter = command.CreateParameter();
                dbParameter.ParameterName = parameter.ParameterName;
                dbParameter.Value = parameter.ParameterValue ?? DBNull.Value;
                command.Parameters.Add(dbParameter);
            }
            return command;
        }

        /// <summary>Closing the reader closes its connection.</summary>
        public IDataReader ExecuteReader(QueryCommand queryCommand, CommandBehavior behavior = CommandBehavior.Default)
        {
            DbConnection connection = CreateConnection();
            try
            {
                connection.Open();
                return createCommand(connection, queryCommand).ExecuteReader(behavior | CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        public object ExecuteScalar(QueryCommand queryCommand)
        {
            using (DbConnection connection = CreateConnection())
            {
                connection.Open();
                return createCommand(connection, queryCommand).ExecuteScalar();
            }
        }
    }

    public class SqliteDataProvider : DataProvider
    {
        public SqliteDataProvider(string name, string connectionString) : base(name, connectionString) { }

        public override DbConnection CreateConnection()
        {
            return new SqliteConnection(ConnectionString);
        }

        List<string> readList(string sql)
        {
            List<string> result = new List<string>();
            using (IDataReader reader = ExecuteReader(new QueryCommand(sql)))
            {
                while (reader.Read()) result.Add(reader.GetString(0));
            }
            return result;
        }

        public override string[] GetTableNameList()
        {
            return readList("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' ORDER BY name").ToArray();
        }

        public override string[] GetViewNameList()
        {
            return readList("SELECT name FROM sqlite_master WHERE type = 'view' ORDER BY name").ToArray();
        }

        /// <summary>The name as the database writes it (SQLite names match case-insensitively).</summary>
        string storedName(string tableName)
        {
            return Array.Find(GetTableNameList(), n => string.Equals(n, tableName, StringComparison.OrdinalIgnoreCase))
                ?? Array.Find(GetViewNameList(), n => string.Equals(n, tableName, StringComparison.OrdinalIgnoreCase))
                ?? tableName;
        }

        /// <summary>Rows of PRAGMA foreign_key_list: referenced table, local column, referenced column.</summary>
        List<string[]> foreignKeys(string tableName)
        {
            List<string[]> result = new List<string[]>();
            using (IDataReader reader = ExecuteReader(new QueryCommand("PRAGMA foreign_key_list([" + tableName + "])")))
            {
                while (reader.Read())
                    result.Add(new[] { storedName(reader["table"].ToString()), reader["from"].ToString(), reader["to"] as string });
            }
            return result;
        }

        protected override Table ReadTableSchema(string tableName, TableType tableType)
        {
            Table table = new Table(storedName(tableName), tableType, this);
            DataTable columns;
            using (IDataReader reader = ExecuteReader(new QueryCommand("SELECT * FROM [" + table.TableName + "]"), CommandBehavior.KeyInfo | CommandBehavior.SchemaOnly))
            {
                columns = ((DbDataReader)reader).GetSchemaTable();
            }
            foreach (DataRow row in columns.Rows)
            {
                TypeCode code = Type.GetTypeCode((Type)row["DataType"]);
                table.Columns.Add(new TableColumn
                {
                    ColumnName = (string)row["ColumnName"],
                    DataType = code == TypeCode.Object ? ((Type)row["DataType"] == typeof(Guid) ? DbType.Guid : DbType.Binary) : (DbType)Enum.Parse(typeof(DbType), code.ToString()),
                    IsPrimaryKey = tableType == TableType.Table && true.Equals(row["IsKey"]),
                    AutoIncrement = tableType == TableType.Table && true.Equals(row["IsAutoIncrement"])
                });
            }
            if (tableType == TableType.View) return table;

            foreach (string[] fk in foreignKeys(table.TableName))
            {
                table.ForeignKeys.Add(new ForeignKeyTable { TableName = fk[0], ColumnName = fk[1], PrimaryColumnName = fk[2] ?? (fk[0] == table.TableName ? table : GetTableSchema(fk[0], TableType.Table)).PrimaryKey.ColumnName, TableType = TableType.Table, Provider = this });
            }
            foreach (string other in GetTableNameList())
            {
                foreach (string[] fk in foreignKeys(other))
                {
                    if (fk[0] == table.TableName)
                        table.PrimaryKeyTables.Add(new PrimaryKeyTable { TableName = other, ColumnName = fk[1], TableType = TableType.Table, Provider = this });
                }
            }
            return table;
        }
    }
}
