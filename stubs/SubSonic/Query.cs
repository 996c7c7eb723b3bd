// Stand-in for SubSonic 2's query types (Query, Where, Comparison, QueryCommand, QueryParameter,
// SharedDbConnectionScope, Aggregate, Utilities.Utility), written from Catalyst's calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using SubSonic.TableSchema;

namespace SubSonic
{
    public enum Comparison
    {
        /// <summary>
        /// SubSonic 2's Comparison has more operators than this, such as NotEquals, Like and
        /// GreaterThan, while this stub has only Equals.
        /// </summary>
        Equals
    }

    public class Where
    {
        public string ColumnName { get; set; }
        public Comparison Comparison { get; set; }
        public object ParameterValue { get; set; }
    }

    /// <summary>Catalyst only hands sets of these on.</summary>
    public class Aggregate { }

    public class QueryParameter
    {
        public string ParameterName { get; set; }
        public DbType DataType { get; set; }
        public ParameterDirection Mode { get; set; } = ParameterDirection.Input;
        public int Size { get; set; }
        public object ParameterValue { get; set; }
    }

    public class QueryCommand
    {
        public QueryCommand(string sql)
        {
            CommandSql = sql;
            Parameters = new List<QueryParameter>();
        }

        public string CommandSql { get; set; }
        public List<QueryParameter> Parameters { get; private set; }
    }

    /// <summary>SELECT * from one table, with AND-ed conditions and an ascending order.</summary>
    public class Query
    {
        readonly Table table;
        readonly List<Where> wheres = new List<Where>();
        readonly List<string> orderBys = new List<string>();

        public Query(Table table)
        {
            this.table = table;
        }

        public bool IsDistinct { get; set; }

        public Query AddWhere(Where where)
        {
            wheres.Add(where);
            return this;
        }

        public Query ORDER_BY(string columnName)
        {
            orderBys.Add("[" + columnName + "]");
            return this;
        }

        QueryCommand buildSelectCommand()
        {
            QueryCommand command = new QueryCommand(null);
            List<string> conditions = new List<string>();
            foreach (Where where in wheres)
            {
                string parameter = "@w" + command.Parameters.Count;
                command.Parameters.Add(new QueryParameter { ParameterName = parameter, ParameterValue = where.ParameterValue });
                // Every condition is written with "=" whatever its Comparison holds, whereas
                // SubSonic 2 writes the operator that the Comparison names.
                conditions.Add(string.Format("[{0}] = {1}", where.ColumnName, parameter));
            }
            command.CommandSql = "SELECT " + (IsDistinct ? "DISTINCT " : "") + "* FROM [" + table.TableName + "]"
                + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "")
                + (orderBys.Count > 0 ? " ORDER BY " + string.Join(", ", orderBys) : "");
            return command;
        }

        public IDataReader ExecuteReader()
        {
            return table.Provider.ExecuteReader(buildSelectCommand());
        }
    }

    /// <summary>An open connection of the provider for the scope's life.</summary>
    public class SharedDbConnectionScope : IDisposable
    {
        public SharedDbConnectionScope(DataProvider provider)
        {
            CurrentConnection = provider.CreateConnection();
            CurrentConnection.Open();
        }

        public DbConnection CurrentConnection { get; private set; }

        public void Dispose()
        {
            CurrentConnection.Dispose();
        }
    }
}

namespace SubSonic.Utilities
{
    public static class Utility
    {
        public static SqlDbType GetSqlDBType(DbType dbType)
        {
            return new SqlParameter { DbType = dbType }.SqlDbType;
        }

        public static bool IsMatch(string stringA, string stringB)
        {
            return string.Equals(stringA, stringB, StringComparison.OrdinalIgnoreCase);
        }
    }
}
