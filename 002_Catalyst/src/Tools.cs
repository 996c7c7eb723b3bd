using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SubSonic;
using Utility = SubSonic.Utilities.Utility;

namespace Catalyst
{
	public class Tools
	{
		#region " Conversion "
		/// <summary>
		/// Converts an object to a specified primitive type
		/// </summary>
		/// <typeparam name="T">Type to which the object should be converted</typeparam>
		/// <param name="obj">Object to be converted</param>
		/// <returns>Object of specied type</returns>
		public T ConvertType<T>(object obj)
		{
			Type targetType = typeof(T);

			//Convert to an enum
			if (targetType.BaseType == typeof(Enum))
			{
				// Enums are parsed from the value's string form, ignoring case, so both member
				// names and numeric strings are accepted. obj must not be null on any path,
				// because ToString and GetType are called on it.
				return (T)Enum.Parse(targetType, obj.ToString(), true);
			}

			// if the type is already type T, return it
			if (obj.GetType() == typeof(T))
				return (T)obj;

			// new for .Net 3.0 allows user to retrieve objects anonymously
			if (isNullable(targetType) || targetType == typeof(Object))
			{
				// Nullable and object targets get a plain cast with no conversion. A boxed int
				// casts to int?, but a boxed long cast to int? throws InvalidCastException.
				return (T)(obj);
			}

			Type currentType = obj.GetType();

			// if type is byte array, convert directly
			if (currentType == typeof(byte[]))
				return (T)Convert.ChangeType(obj, currentType);

			// type is something else so use IConvertable
			return (T)Convert.ChangeType(obj, targetType);
		}
		#endregion

		#region " Auxiliary Methods "
		private bool isNullable(Type objType)
		{
			if (!objType.IsGenericType) return false;
			return objType.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
		}
		#endregion

		#region Data

		public class Data
		{
			/// <summary>
			/// This command links BeginSaveAsync to EndSaveAsync. One Data instance can track only
			/// one pending save, because a second Begin replaces it.
			/// </summary>
			private SqlCommand sqlCommand;

			/// <summary>
			/// The scope that holds the save's connection open from BeginSaveAsync until
			/// EndSaveAsync disposes it.
			/// </summary>
			private SharedDbConnectionScope connectionScope;

			/// <summary>
			/// Builds a Where object which can be used with builtin SubSonic retrieval methods.
			/// </summary>
			/// <param name="ColumnName">The column being filtered (usually "PrimaryKey")</param>
			/// <param name="ParameterValue">The column value being evaluated</param>
			/// <returns></returns>
			public static Where CreateWhere(string ColumnName, object ParameterValue)
			{
				return Data.CreateWhere(ColumnName, SubSonic.Comparison.Equals, ParameterValue);
			}

			/// <summary>
			/// Builds a Where object which can be used with builtin SubSonic retrieval methods.
			/// </summary>
			/// <param name="ColumnName">The column being filtered (usually "PrimaryKey")</param>
			/// <param name="Comparison">The comparison operator to be used</param>
			/// <param name="ParameterValue">The column value being evaluated</param>
			/// <returns></returns>
			public static Where CreateWhere(string ColumnName, SubSonic.Comparison Comparison, object ParameterValue)
			{
				Where where = new Where();
				where.ColumnName = ColumnName;
				where.Comparison = Comparison;
				where.ParameterValue = ParameterValue;

				return where;
			}

			/// <summary>
			/// Retrieves the unique objects from the supplied column.
			/// </summary>
			/// <param name="Schema">Schema of table being queried.</param>
			/// <param name="ColumnName">Column name to search for.</param>
			/// <returns></returns>
			public static object[] GetInObjects(TableSchema.Table Schema, string ColumnName)
			{
				List<Where> WhereClauses = null;
				return GetInObjects(Schema, ColumnName, WhereClauses);
			}

			/// <summary>
			/// Retrieves the unique objects from the supplied column and appliesthe supplied Where clause to the query.
			/// </summary>
			/// <param name="Schema">Schema of table being queried.</param>
			/// <param name="ColumnName">Column name to search for.</param>
			/// <param name="WhereClause">Where clause to filter the query.</param>
			/// <returns></returns>
			public static object[] GetInObjects(TableSchema.Table Schema, string ColumnName, Where WhereClause)
			{
				List<Where> WhereClauses = null;

				if (WhereClause != null)
				{
					WhereClauses = new List<Where>();
					WhereClauses.Add(WhereClause);
				}

				return GetInObjects(Schema, ColumnName, WhereClauses);
			}

			/// <summary>
			/// Retrieves the unique objects from the supplied column and appliesthe supplied Where clauses to the query.
			/// </summary>
			/// <param name="Schema">Schema of table being queried.</param>
			/// <param name="ColumnName">Column name to search for.</param>
			/// <param name="WhereClauses">Where clause(s) to filter the query.</param>
			/// <returns></returns>
			public static object[] GetInObjects(TableSchema.Table Schema, string ColumnName, List<Where> WhereClauses)
			{
				Query Query = new Query(Schema);

				if (WhereClauses != null && WhereClauses.Count > 0)
				{
					foreach (Where where in WhereClauses)
						Query.AddWhere(where);
				}

				return GetInObjects(Query, ColumnName);
			}

			public static object[] GetInObjects(Query Query, string ColumnName)
			{
				// set to distinct
				Query.IsDistinct = true;
				// The query is DISTINCT and ordered. The Contains check below also drops repeats,
				// using Equals on the boxed values with a linear search.
				Query.ORDER_BY(ColumnName);
				List<Object> inObjects = new List<object>();
				IDataReader reader = null;

				try
				{
					reader = Query.ExecuteReader();
					while (reader.Read())
					{
						if (!inObjects.Contains(reader[ColumnName]))
							inObjects.Add(reader[ColumnName]);
					}
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}

				return inObjects.ToArray();
			}

			/// <summary>
			/// This is just for DAO. No Auxiliary methods here, please.
			/// </summary>
			/// <typeparam name="T"></typeparam>
			/// <param name="DAORecord"></param>
			/// <param name="callback"></param>
			/// <param name="stateObject"></param>
			/// <returns></returns>
			public IAsyncResult BeginSaveAsync<T>(string AsyncProviderName, ActiveRecord<T> DAORecord, AsyncCallback callback, object stateObject) where T : ActiveRecord<T>, new()
			{
				// The record's table is registered with the named provider if missing, so the
				// provider knows the schema.
				DataProvider provider = DataService.GetInstance(AsyncProviderName);

				List<string> tableNames = new List<string>(provider.GetTableNameList());
				TableSchema.Table t = DAORecord.GetSchema();
				if (!tableNames.Contains(t.TableName))
				{
					provider.AddSchema(t.TableName, t);
				}

				//get the shared connection 
				connectionScope = new SharedDbConnectionScope(provider);
				SqlConnection conn = (SqlConnection)connectionScope.CurrentConnection;

				QueryCommand cmd = DAORecord.GetSaveCommand();

				sqlCommand = new SqlCommand(cmd.CommandSql, conn);

				addSqlParameters(sqlCommand, cmd);

				return sqlCommand.BeginExecuteReader(callback, stateObject);
			}

			/// <summary>
			/// This is just for DAO. No Auxiliary methods here, please.
			/// </summary>
			/// <typeparam name="T"></typeparam>
			/// <param name="DAORecord"></param>
			/// <param name="asyncResult"></param>
			public void EndSaveAsync<T>(ActiveRecord<T> DAORecord, IAsyncResult asyncResult) where T : ActiveRecord<T>, new()
			{
				SqlDataReader reader = null;
				//wait for the command to return
				try
				{
					using (reader = sqlCommand.EndExecuteReader(asyncResult))
					{
						// The save command's first row must carry a column named newId, which
						// becomes the primary key. With no row, the key is left unchanged.
						if (reader.Read())
						{
							DAORecord.GetColumnSettings().SetValue(
														DAORecord.GetSchema().PrimaryKey.ColumnName,
														reader["newId"])
							;
						}
					}
				}
				finally
				{
					// The using block has already closed the reader. Closing it again has no
					// effect.
					if (reader != null)
					{
						reader.Close();
					}
					connectionScope.Dispose();
				}
			}

			/// <summary>
			/// This is just for DAO. No Auxiliary methods here, please.
			/// </summary>
			/// <typeparam name="T"></typeparam>
			/// <param name="DAORecord"></param>
			/// <param name="TransactionalConnection"></param>
			/// <param name="Transaction"></param>
			/// <returns></returns>
			public static int TransactionalSave<T>(ActiveRecord<T> DAORecord, SqlConnection TransactionalConnection, SqlTransaction Transaction) where T : ActiveRecord<T>, new()
			{
				// Stays -1 when the command returns no value or DBNull.
				int _insertedID = -1;

				QueryCommand cmd = DAORecord.GetSaveCommand();

				SqlCommand _dbCommand = new SqlCommand(cmd.CommandSql, TransactionalConnection);

				//Only if the Transaction isn't null
				if (Transaction != null)
				{
					_dbCommand.Transaction = Transaction;
				}

				addSqlParameters(_dbCommand, cmd);

				object returnValue = _dbCommand.ExecuteScalar();

				if (returnValue != null && returnValue != DBNull.Value)
				{
					// This is a direct unboxing, so the scalar must be a boxed int. A decimal or
					// long result throws InvalidCastException.
					_insertedID = (int)returnValue;
				}

				return _insertedID;
			}


			#region " Auxiliary methods "

			/// <summary>
			/// Adds the SQL parameters.
			/// </summary>
			/// <param name="SqlCommand">The SQL command.</param>
			/// <param name="QueryCommand">The query command.</param>
			private static void addSqlParameters(SqlCommand SqlCommand, QueryCommand QueryCommand)
			{
				if (QueryCommand.Parameters != null)
				{
					foreach (QueryParameter param in QueryCommand.Parameters)
					{
						SqlParameter sqlParam = new SqlParameter(param.ParameterName,
							 Utility.GetSqlDBType(param.DataType));

						sqlParam.Direction = param.Mode;

						// Size is copied only for input parameters. Output and InputOutput
						// parameters keep the default size.
						if (sqlParam.Direction != ParameterDirection.Output && sqlParam.Direction != ParameterDirection.InputOutput)
						{
							sqlParam.Size = param.Size;
						}

						// A null value, or one whose string form matches "null", is sent as
						// DBNull.
						if (param.ParameterValue == null ||
							 (Utility.IsMatch(param.ParameterValue.ToString(), "null")))
						{
							sqlParam.Value = DBNull.Value;
						}
						else if (param.DataType == DbType.Guid)
						{
							string guid = param.ParameterValue.ToString();
							// For Guid parameters, an empty string is sent as DBNull. "DEFAULT"
							// leaves Value unset. Any other malformed string makes new Guid throw
							// FormatException.
							if (!String.IsNullOrEmpty(guid))
							{
								if (!Utility.IsMatch(guid, "DEFAULT"))
									sqlParam.Value = new Guid(param.ParameterValue.ToString());
							}
							else
								sqlParam.Value = DBNull.Value;
						}
						else
							sqlParam.Value = param.ParameterValue;

						SqlCommand.Parameters.Add(sqlParam);
					}
				}
			}

			#endregion
		}

		#endregion
	}
}
