// Stand-in for SubSonic 2's ActiveRecord<T> and ActiveList<ItemType, ListType>, written from
// Catalyst's calls: a record keeps its column values by name and saves itself through its
// schema's provider (insert when new, else update).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using SubSonic.TableSchema;

namespace SubSonic
{
    [Serializable]
    public abstract class ActiveRecord<T> where T : ActiveRecord<T>, new()
    {
        protected Table table;
        readonly TableColumnSettingCollection columnSettings = new TableColumnSettingCollection();
        bool isNew = true;

        protected ActiveRecord() { }

        public Table BaseSchema
        {
            get { return table; }
            set { table = value; }
        }

        public bool IsLoaded { get; set; }

        public bool IsNew
        {
            get { return isNew; }
            set { isNew = value; }
        }

        protected void SetLoadState()
        {
            IsLoaded = true;
            IsNew = false;
        }

        public Table GetSchema()
        {
            return table;
        }

        public TableColumnSettingCollection GetColumnSettings()
        {
            return columnSettings;
        }

        /// <summary>DBNull is kept as null.</summary>
        public void SetColumnValue(string columnName, object value)
        {
            columnSettings.SetValue(columnName, value == DBNull.Value ? null : value);
        }

        /// <summary>Throws ArgumentException for a column that is neither in the schema nor set.</summary>
        public object GetColumnValue(string columnName)
        {
            TableColumnSetting setting = columnSettings.Find(columnName);
            if (setting != null) return setting.CurrentValue;
            if (table != null && table.GetColumn(columnName) != null) return null;
            throw new ArgumentException(string.Format("There is no column named \"{0}\"", columnName), "columnName");
        }

        public CT GetColumnValue<CT>(string columnName)
        {
            object value = GetColumnValue(columnName);
            if (value == null) return default(CT);
            if (value is CT) return (CT)value;
            return (CT)Convert.ChangeType(value, typeof(CT));
        }

        public object GetPrimaryKeyValue()
        {
            return GetColumnValue(table.PrimaryKey.ColumnName);
        }

        public virtual void Load(DataRow dr)
        {
            foreach (TableColumn column in table.Columns)
                SetColumnValue(column.ColumnName, dr[column.ColumnName]);
            SetLoadState();
        }

        /// <summary>Reads the first row, with the columns of the current schema.</summary>
        public void Load(DataTable dataTable)
        {
            if (dataTable.Rows.Count == 0) return;
            foreach (TableColumn column in table.Columns)
                SetColumnValue(column.ColumnName, dataTable.Rows[0][column.ColumnName]);
            SetLoadState();
        }

        /// <summary>Reads the reader's current row.</summary>
        public void Load(IDataReader reader)
        {
            for (int i = 0; i < reader.FieldCount; i++)
                SetColumnValue(reader.GetName(i), reader[i]);
            SetLoadState();
        }

        public void LoadAndCloseReader(IDataReader reader)
        {
            if (reader.Read()) Load(reader);
            reader.Close();
        }

        /// <summary>
        /// An insert of a record whose key the database gives yields that key as column newId.
        /// </summary>
        public QueryCommand GetSaveCommand()
        {
            QueryCommand command = new QueryCommand(null);
            List<string> names = new List<string>();
            List<string> sets = new List<string>();
            TableColumn key = table.PrimaryKey;
            foreach (TableColumn column in table.Columns)
            {
                object value = GetColumnValue(column.ColumnName);
                if (column.AutoIncrement && (isNew || column != key)) continue;
                string parameter = "@p" + command.Parameters.Count;
                command.Parameters.Add(new QueryParameter { ParameterName = parameter, DataType = column.DataType, ParameterValue = value });
                names.Add("[" + column.ColumnName + "]");
                if (column != key) sets.Add("[" + column.ColumnName + "] = " + parameter);
            }
            if (isNew)
            {
                // This stub always writes SQLite SQL (bracketed names, last_insert_rowid()),
                // whatever the provider; SubSonic 2 builds the statement with a SQL generator
                // chosen by the provider.
                command.CommandSql = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2}); SELECT last_insert_rowid() AS newId",
                    table.TableName, string.Join(", ", names), string.Join(", ", command.Parameters.ConvertAll(p => p.ParameterName)));
            }
            else
            {
                command.CommandSql = string.Format("UPDATE [{0}] SET {1} WHERE [{2}] = @p{3}",
                    table.TableName, string.Join(", ", sets), key.ColumnName, names.IndexOf("[" + key.ColumnName + "]"));
            }
            return command;
        }

        /// <summary>
        /// Writes userName to CreatedBy (on insert) and ModifiedBy, and the time to CreatedOn and
        /// ModifiedOn, where the table has those columns.
        /// </summary>
        public void Save(string userName)
        {
            DateTime now = DateTime.Now;
            foreach (TableColumn column in table.Columns)
            {
                switch (column.ColumnName.ToLowerInvariant())
                {
                    case "createdby": if (isNew) SetColumnValue(column.ColumnName, userName); break;
                    case "createdon": if (isNew) SetColumnValue(column.ColumnName, now); break;
                    case "modifiedby": SetColumnValue(column.ColumnName, userName); break;
                    case "modifiedon": SetColumnValue(column.ColumnName, now); break;
                }
            }
            object newId = table.Provider.ExecuteScalar(GetSaveCommand());
            TableColumn key = table.PrimaryKey;
            if (isNew && key != null && key.AutoIncrement)
                SetColumnValue(key.ColumnName, newId);
            SetLoadState();
        }
    }

    /// <summary>Nothing of it is called.</summary>
    public interface IAbstractList { }

    [Serializable]
    public abstract class ActiveList<ItemType, ListType> : BindingList<ItemType>, IAbstractList
        where ItemType : ActiveRecord<ItemType>, new()
        where ListType : ActiveList<ItemType, ListType>, new()
    {
        public void AddRange(IEnumerable<ItemType> items)
        {
            foreach (ItemType item in items) Add(item);
        }
    }
}
