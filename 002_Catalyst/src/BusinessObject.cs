/*
 * Gives a SubSonic ActiveRecord subclass named values, declared through GetMappings, that are read
 * and written by name instead of by column. GetObjectValue fills a value on first read, either
 * from a column of the loaded row or, for a relation, by finding the joining key in the table
 * schema and asking the related object or list to load itself from cached table data. SetValue
 * writes both the mapping and its underlying column. Save sets every column that no mapping keeps,
 * other than the primary key, to DBNull before the base save. A schema must be set, by a Load
 * overload or GetTableSchema, before values are read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SubSonic;
using SubSonic.Schema;
using System.Data.SqlClient;
using System.Xml.Serialization;
using SubSonic.Sugar;
using Catalyst.Cloning;
using System.Reflection.Emit;


namespace Catalyst
{
    /// <summary>
    /// The Business Object class provides Business Layer functions for each table or view  .
    /// </summary>
    public abstract class BusinessObject<ItemType> : ActiveRecord<ItemType>, IBusinessObject, IDataRelational where ItemType : BusinessObject<ItemType>, new()
    {

        #region vars

        /// <summary>
        /// Cache of the subclass's GetMappings result, filled by getMappings on first use, so
        /// mapping values and their IsLoaded flags persist on this instance between calls.
        /// </summary>
        internal MappingList mappingList;
        /// <summary>
        /// Copy of the names given to LoadRelations; the same full list is handed on to each
        /// related object that gets loaded.
        /// </summary>
        List<string> relationNamesToLoad;

        #endregion
        #region constructors
        /// <summary>
        /// The protected BusinessObject constructor is required for every class that inherits from the BusinessObject class.  
        /// </summary>
        protected BusinessObject() : base() { }
        #endregion

        #region Mappings
        /// <summary>
        /// Calls the abstract GetMappings at most once per instance and throws when it returns
        /// null, so callers never get a null list.
        /// </summary>
        private MappingList getMappings()
        {
            if (this.mappingList == null)
            {
                this.mappingList = GetMappings();
                if (this.mappingList == null)
                {
                    throw new Exception(string.Format("No mappings found for BusinessObject {0}", this.GetType().FullName));
                }
            }
            return this.mappingList;
        }
        public abstract MappingList GetMappings();
        #endregion

        #region internal

        /// <summary>
        /// Resolved by name on the first CreateTableSchema call and reused afterwards, so a later
        /// ProviderName argument is not looked up again.
        /// </summary>
        SubSonic.DataProvider provider;
        /// <summary>
        /// Asks the provider for the named schema, typed as a view when the provider lists that
        /// name among its views and as a table otherwise.
        /// </summary>
        public TableSchema.Table CreateTableSchema(string ProviderName, string TableName)
        {
            if (provider == null)
            {
                provider = DataService.Providers[  ProviderName ];
            }

            return provider.GetTableSchema(TableName,  getTableType(TableName));  
        }


        /// <summary>
        /// Needs provider to be set first, which CreateTableSchema does; the name must match a view
        /// name exactly as List.Contains compares strings.
        /// </summary>
        private TableType getTableType(string tableName)
        {
            List<string> viewNames = new List<string>(provider.GetViewNameList());

            if (viewNames.Contains(tableName)) return TableType.View;

            return TableType.Table;

        }

        /// <summary>
        /// Load an object from a DataTable.
        /// </summary>
        public new void Load(DataTable DataTable)
        {
            // The schema comes from the subclass before the base load, so the base maps the data's
            // columns against it.
            BaseSchema = GetTableSchema();
            base.Load(DataTable);
        }

        /// <summary>
        /// Load an object using the DataReader.
        /// </summary>
        public new void Load(IDataReader Reader)
        {
            BaseSchema = GetTableSchema();
            base.Load(Reader);
        }

        /// <summary>
        /// Load an object from a DataRow.
        /// </summary>
        protected internal void Load(TableSchema.Table TableSchema, DataTable DataTable)
        {
            // The caller's schema replaces the subclass's own, which lets a related table's schema
            // be loaded into this object.
            BaseSchema = TableSchema;
            base.Load(DataTable);
        }

        /// <summary>
        /// Load an object using the DataReader.
        /// </summary>
        protected internal void Load(TableSchema.Table TableSchema, IDataReader Reader)
        {
            BaseSchema = TableSchema;
            base.Load(Reader);
        }

        /// <summary>
        /// Load an object using the DataReader and close it.
        /// </summary>
        protected internal void LoadAndCloseReader(TableSchema.Table TableSchema, IDataReader Reader)
        {
            // Same as the reader overload above, but the base load also closes the reader.
            BaseSchema = TableSchema;
            base.LoadAndCloseReader(Reader);
        }

        /// <summary>
        /// Don't have a TableSchema but know the Column Names you want to load.
        /// </summary>
        public void Load(TableSchema.TableColumnSettingCollection ColumnSettings)
        {
            // Only the listed columns are set; the others keep their current values.
            BaseSchema = GetTableSchema();
            foreach (TableSchema.TableColumnSetting ColumnSetting in ColumnSettings)
            {
                SetColumnValue(ColumnSetting.ColumnName, ColumnSetting.CurrentValue);
            }

            // Marks the record loaded directly, whereas the dictionary and row loaders call
            // SetLoadState.
            IsLoaded = true;
        }
       
        #endregion


        #region internal relational methods
        /// <summary>
        /// Scans the cached rows of the related schema and loads the first row whose ForeignKeyName
        /// column equals PrimaryKeyValue; with no match the object stays unloaded. The comparison
        /// uses object.Equals, so a boxed Int32 key of 5 does not match a column value held as
        /// Int64 5.
        /// </summary>
        public void LoadAsRelation(TableSchema.Table RelatedTableSchema, string ForeignKeyName, object PrimaryKeyValue, HashSet<Aggregate> Aggregates)
        {
            BaseSchema = RelatedTableSchema;

            DataTable RelatedTableDataCache = CachedDataLoader.GetCachedData(new CachedDataLoader.DataRequest(BaseSchema));

            foreach (DataRow Row in RelatedTableDataCache.Rows)
            {
                if (Row[ForeignKeyName].Equals(PrimaryKeyValue))
                {
                    Load(BaseSchema, Row);
                    break;
                }
            }

        }

        /// <summary>
        /// With lazy loading on, relations loaded by LoadRelations are remembered and skipped on
        /// later calls, and GetObjectValue skips mappings already flagged IsLoaded; XmlIgnore keeps
        /// the switch out of XML serialization.
        /// </summary>
        private bool useLazyLoading = true;
        [XmlIgnore]
        public bool UseLazyLoading
        {
            get { return useLazyLoading; }
            set { useLazyLoading = value; }
        }

        /// <summary>
        /// A null or empty list does nothing. For each named relation mapping whose value
        /// implements IDataRelational, the related schema is fetched, the joining column is found,
        /// the related value is loaded with this row's primary key value, and the same names are
        /// then loaded on that value in turn. Names that are not relation mappings are skipped.
        /// </summary>
        public void LoadRelations(List<string> RelationNames)
        {

            if (RelationNames != null && RelationNames.Count > 0)
            {
                relationNamesToLoad = new List<string>(RelationNames);

                string mappedTableName = null;
                string foreignKey = null;
                string primaryKey = null;

                MappingList mappings = getMappings();
                
                DataRelationMapping foreignGetter = null;

                if (mappings != null)
                {
                    foreach (string RelationName in relationNamesToLoad)
                    {
                        try
                        {
                            // With lazy loading on, checkIfLoaded runs here before
                            // flagObjectAsLoaded below, which creates the set that
                            // flagObjectAsLoaded needs.
                            if (mappings[RelationName] != null && (!useLazyLoading || !checkIfLoaded(RelationName)))
                            {
                                //get relation mappings
                                if (mappings[RelationName] is DataRelationMapping && mappings[RelationName].Value is IDataRelational)
                                {
                                   

                                        foreignGetter = (DataRelationMapping)mappings[RelationName];
                                        // The schema is fetched from the related table's provider
                                        // by its name and type; its TableName is what the key
                                        // search below matches against.
                                        TableSchema.Table relatedTable = foreignGetter.RelatedTable.Provider.GetTableSchema(foreignGetter.RelatedTable.TableName, foreignGetter.RelatedTable.TableType);
                                        mappedTableName = relatedTable.TableName;

                                        //validate relationship exists
                                        primaryKey = GetPrimaryKeyName(); 

                                        foreach (TableSchema.PrimaryKeyTable primary in table.PrimaryKeyTables)
                                        {
                                            if (primary.Name == mappedTableName)
                                            {
                                                // The loop does not stop, so the last matching entry
                                                // wins; foreignKey is declared outside the name
                                                // loop, so with no match it keeps the previous
                                                // relation's value, or null for the first.
                                                foreignKey = primary.ColumnName;
                                            }
                                        }

                                        ((IDataRelational)foreignGetter.Value).LoadAsRelation(relatedTable, foreignKey, GetColumnValue(primaryKey),foreignGetter.Aggregates);

                                        //mark as loaded
                                        if (foreignGetter.Value != null && useLazyLoading) flagObjectAsLoaded(RelationName);

                                        //load relation relations

                                        IDataRelational foreignValue = foreignGetter.Value as IDataRelational;

                                        // The nested object gets the whole name list; names it has
                                        // no mapping for are skipped there.
                                        if (foreignValue != null)
                                            foreignValue.LoadRelations(relationNamesToLoad);

                                       
                                }
                            }
                        }
                        catch (KeyNotFoundException)
                        {
                        }

                    }
                    
                }
            }
        }

        /// <summary>
        /// Lower-cased names of relations loaded through LoadRelations; created by checkIfLoaded on
        /// its first call.
        /// </summary>
        HashSet<string> loadedObjectValues;

        /// <summary>
        /// Lower-cases only the requested name, so the match is case-insensitive because stored
        /// names are lower-cased too; always false when lazy loading is off.
        /// </summary>
        private bool checkIfLoaded(string objectName)
        {
            if (useLazyLoading)
            {
                if (loadedObjectValues == null) loadedObjectValues = new HashSet<string>();

                foreach (string name in loadedObjectValues)
                {
                    if (name == objectName.ToLower())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Stores the lower-cased name, so "Orders" and "ORDERS" count as one relation.
        /// </summary>
        private void flagObjectAsLoaded(string objectName)
        {
            if (useLazyLoading && !loadedObjectValues.Contains(objectName.ToLower()))
            {
                loadedObjectValues.Add(objectName.ToLower());
            }
        }

        #endregion

        #region get properties

        /// <summary>
        /// Needs table to be set; returns only the single primary key column the schema reports.
        /// </summary>
        public string GetPrimaryKeyName()
        {
            return table.PrimaryKey.ColumnName;
        }

        /// <summary>
        /// ensures that table object has relationship and primary keys specified
        /// if relationships exist
        /// </summary>
        private void ensureFullTableSchema()
        {
            //we need to check if the primary keys exist.

            if (table.PrimaryKeyTables.Count == 0 && table.ForeignKeys.Count == 0)
            {
                // Refetched only when neither key collection has entries, so a table with no keys
                // at all is refetched on every call.
                table = table.Provider.GetTableSchema(table.TableName,  table.TableType);
            }
        }

        /// <summary>
        /// Returns null when no schema is set and throws when Name is not in the mappings. A
        /// mapping already flagged IsLoaded under lazy loading returns its stored value unchanged.
        /// </summary>
        public object GetObjectValue(string Name)
        {
            if (table != null)
            {
                MappingList mappings = getMappings();

                if (mappings.ContainsKey(Name))
                {
                    Mapping mapping = mappings[Name];

                    //check if it's already loaded
                    if (mapping != null && (!useLazyLoading || !mapping.IsLoaded))
                    {
                        //get relation mappings
                        if (mapping is DataRelationMapping && mapping.Value is IDataRelational)
                        {
                            DataRelationMapping foreignGetter = (DataRelationMapping)mapping ;

                            // The related schema is fetched fresh from its provider; its TableName
                            // is matched against this table's key collections below.
                            TableSchema.Table relatedTable = foreignGetter.RelatedTable.Provider.GetTableSchema(foreignGetter.RelatedTable.TableName, foreignGetter.RelatedTable.TableType);
                            string relatedTableName = relatedTable.TableName;

                            string mappedForeignKey = null;
                            string mappedPrimaryKey = null;

                            ensureFullTableSchema();
                            //validate relationship exists
                            bool foundRelation = false;
                            Object primaryKeyValue = null;
                            // First search: the related table appears among this table's
                            // primary-key tables. For example, if an entry named "Orders" has
                            // ColumnName "CustomerID" and no ForeignKeyColumnName is set, this
                            // row's primary key value, say 7, is later passed with "CustomerID",
                            // so related rows whose CustomerID is 7 match.
                            foreach (TableSchema.PrimaryKeyTable primary in table.PrimaryKeyTables)
                            {
                                if (primary.Name == relatedTableName)
                                {
                                    if (!string.IsNullOrEmpty(foreignGetter.ForeignKeyColumnName))
                                    {
                                        mappedForeignKey = foreignGetter.ForeignKeyColumnName;
                                    }
                                    else
                                    {
                                        mappedForeignKey = GetPrimaryKeyName();
                                    }
                                    mappedPrimaryKey = primary.ColumnName;
                                    foundRelation = true;
                                    break;
                                }
                            }

                            if (!foundRelation)
                            {
                                
                                // Second search: this table holds a foreign key to the related
                                // table, so this row's key column value is matched against the
                                // related table's PrimaryColumnName.
                                foreach (TableSchema.ForeignKeyTable fk in table.ForeignKeys)
                                {
                                    if (fk.Name == relatedTableName)
                                    {
                                        mappedForeignKey = fk.ColumnName;
                                        mappedPrimaryKey = fk.PrimaryColumnName;
                                        foundRelation = true;
                                        break;
                                    }
                                }
                            }

                            if (foundRelation)// we've found the relationship
                            {
                                try
                                {
                                    // An ArgumentException, for example for a column the loaded
                                    // row lacks, leaves the key null, so nothing is loaded below.
                                    primaryKeyValue = GetColumnValue(mappedForeignKey);
                                }
                                catch (ArgumentException)
                                {
                                    //this is fine. Leave primaryKeyValue = null;
                                }

                            }
                            else //search in the related tables primary key
                            {
                                // The first cached row of the shared table that matches gives the
                                // key. Finding a shared table ends the search even when no row
                                // matches, which leaves primaryKeyValue null.
                                foreach (TableSchema.PrimaryKeyTable primary in table.PrimaryKeyTables)
                                {
                                    if (foundRelation)
                                    {
                                        break;
                                    }
                                    foreach (TableSchema.PrimaryKeyTable relatedPrimary in relatedTable.PrimaryKeyTables)
                                    {
                                        if (primary.Name == relatedPrimary.Name)
                                        {
                                            // The shared table's schema and cached rows are used
                                            // to map this object's primary key onto the related
                                            // table's key.
                                            TableSchema.Table relatedPrimaryKeyTable = relatedPrimary.Provider.GetTableSchema(relatedPrimary.TableName, relatedPrimary.TableType);
                                            DataTable dataCache = CachedDataLoader.GetCachedData(new CachedDataLoader.DataRequest (relatedPrimaryKeyTable) );

                                            foreach (DataRow row in dataCache.Rows)
                                            {
                                                if (row[primary.ColumnName].Equals(this.GetColumnValue(GetPrimaryKeyName())))
                                                {
                                                    primaryKeyValue = row[relatedPrimary.ColumnName];
                                                    mappedPrimaryKey = relatedTable.PrimaryKey.ColumnName;
                                                    break;
                                                }
                                            }
                                            foundRelation = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Reached only when none of the three searches found a link between
                            // the two tables.
                            if (!foundRelation)
                            {

                                //throw an exception
                                throw new Exception(string.Format(@"No relationship defined in database between tables ""{0}"" and ""{1}"".", this.table.TableName, relatedTableName));
                            }
                            else //populate object
                            {

                                // With a null key nothing is loaded and IsLoaded stays false, so
                                // the next read tries again.
                                if (primaryKeyValue != null)
                                {
                                    ((IDataRelational)mapping.Value).LoadAsRelation(relatedTable, mappedPrimaryKey, primaryKeyValue, foreignGetter.Aggregates);
                                                        
                                    // IsLoaded is set only when a single object actually loaded or
                                    // a list got rows; an empty list is looked up again on every
                                    // read.
                                    if (mapping.Value is IBusinessObject)
                                    {
                                        if (((IBusinessObject)mapping.Value).IsLoaded)
                                        {
                                            mapping.IsLoaded = true;
                                        }
                                    }
                                    else if (mapping.Value is IBusinessObjectList)
                                    {
                                        if (((IBusinessObjectList)mapping.Value).Count > 0)
                                        {
                                            mapping.IsLoaded = true;
                                        }
                                    }

                                }
                            }
                        }
                        else if (mapping is DataMapping)
                        {
                            // An empty ColumnName skips loading and returns the mapping's current
                            // value.
                            DataMapping dataMapping = (DataMapping)mapping;
                            if (!string.IsNullOrEmpty(dataMapping.ColumnName))
                            {
                                Object val = null;

                                try
                                {
                                    // Any failure while reading the column is swallowed and
                                    // treated as a null value.
                                    val = GetColumnValue<Object>(dataMapping.ColumnName);
                                }
                                catch { }
                                
                                if (val != null)
                                {
                                    // Enum.Parse accepts the value's text, so a stored 2 becomes
                                    // "2" and parses by number, while a stored "Active" parses by
                                    // member name.
                                    if (mapping.Type.IsEnum)
                                    {
                                        mapping.Value = Enum.Parse(dataMapping.Type, val.ToString());
                                    }
                                    else
                                    {
                                        mapping.Value = val;
                                    }
                                }
                                else
                                {

                                    // A null column sets Boolean mappings to false; mappings of
                                    // any other type keep whatever value they already hold.
                                    if (mapping.Type != typeof(Object))
                                    {
                                        switch (mapping.Type.Name)
                                        {
                                            case "Boolean":
                                                mapping.Value = false;
                                                break;
                                        }
                                    }
                                }

                                // Null values leave IsLoaded false, so a null column is read again
                                // on each call.
                                if (mapping.Value != null)
                                {
                                    mapping.IsLoaded = true;
                                }
                            }
                        }
                        else
                        {
                            // Also reached by a relation mapping whose value is null or does not
                            // implement IDataRelational.
                            throw new Exception(string.Format("Mapping \"{0}\" cannot be an abstract Mapping", Name));
                        }

                    }


                    return mapping.Value;
                }
                else
                {
                    throw new Exception(string.Format("Mapping \"{0}\" does not exist in MappingList", Name));
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A null result gives default(T), for example 0 for int; other values go through
        /// Tools.ConvertType.
        /// </summary>
        public T GetObjectValue<T>(string Name)
        {
            Object val = GetObjectValue(Name);

            if (val != null)
            {
                return new Tools().ConvertType<T>(val);
            }else
                return default(T);
        }

        #endregion


        #region set properties
        /// <summary>
        /// The name is matched case-insensitively. If no schema can be found nothing happens; if no
        /// mapping matches it throws. The mapping's value is set first, then the column behind it.
        /// </summary>
        public void SetValue(string Name, Object Obj)
        {

            if (table == null)
            {
                table = GetTableSchema();
            }

            if (table != null)
            {
                MappingList mappings = getMappings();
                bool wasSet = false;

                foreach (KeyValuePair<string, Mapping> getter in mappings)
                {
                    if (getter.Key.ToLower() == Name.ToLower())
                    {
                        getter.Value.Value = Obj;
                        wasSet = true;

                        if (getter.Value is DataMapping)
                        {
                            DataMapping mapping = (DataMapping)getter.Value;
                            // A data mapping writes the new value straight into its column.
                            SetColumnValue(mapping.ColumnName, mapping.Value);
                        }
                        else if (getter.Value is DataRelationMapping)
                        {
                            // A relation mapping writes into this table's foreign key column the
                            // related object's primary key, or the value itself when it is not a
                            // business object, such as a bare key.
                            DataRelationMapping mapping = (DataRelationMapping)getter.Value;
                            string relatedTableName = mapping.RelatedTable.TableName;

                            string mappedForeignKey = null;

                            ensureFullTableSchema();

                            // Only relations where this table holds the foreign key are written.
                            // With no match, mappedForeignKey stays null, no column matches, and
                            // nothing is set.
                            foreach (TableSchema.ForeignKeyTable fk in table.ForeignKeys)
                            {
                                if (fk.Name == relatedTableName)
                                {
                                    mappedForeignKey = fk.ColumnName;
                                    break;
                                }
                            }
                            Object primaryKeyValue = null;
                            foreach (TableSchema.TableColumn column in table.Columns)
                            {
                                if (column.ColumnName == mappedForeignKey)
                                {
                                    try
                                    {
                                        if (mapping.Value is IBusinessObject)
                                        {
                                            primaryKeyValue = ((IBusinessObject)mapping.Value).GetPrimaryKeyValue();
                                        }
                                        else
                                        {
                                            primaryKeyValue = mapping.Value;
                                        }
                                        SetColumnValue(mappedForeignKey, primaryKeyValue);
                                    }
                                    catch (NullReferenceException) { }
                                    break;
                                }
                            }
                        }

                        break;
                    }
                }
                if (!wasSet)
                {
                    throw new Exception(string.Format("Mapping \"{0}\" does not exist in MappingList", Name));
                }
            }
        }
        #endregion


        #region records & loading

        /// <summary>
        /// Loads a record from a dictionary of column names and values
        /// </summary>
        public void Load(Dictionary<string, Object> fields)
        {
            Load(GetTableSchema(), fields);
        }

        protected internal void Load(TableSchema.Table TableSchema, Dictionary<string, Object> fields)
        {
            BaseSchema = TableSchema;

            foreach (KeyValuePair<string, Object> pair in fields)
            {
                // Keys are lower-cased before they are used as column names.
                SetColumnValue(pair.Key.ToLower(), pair.Value);
            }
            // The base SetLoadState marks the record as loaded after all fields are set.
            SetLoadState();
        }

        /// <summary>
        /// Loads a record from a data row for speed
        /// </summary>
        public override void Load(DataRow dr)
        {
            Load(GetTableSchema(), dr);
        }

        public void Load(TableSchema.Table TableSchema, DataRow Row)
        {
            BaseSchema = TableSchema;
            // Every column of the schema must exist in the row; the DataRow indexer throws
            // ArgumentException for a missing one.
            foreach (TableSchema.TableColumn column in BaseSchema.Columns)
            {
                SetColumnValue(column.ColumnName, Row[column.ColumnName]);
            }
            SetLoadState();
        }

        #endregion

        /// <summary>
        /// Saves with an empty user name.
        /// </summary>
        public virtual void Save()
        {
            Save(string.Empty);
        }
        public virtual void Save(int userID)
        {
            // Numeric and Guid user ids are saved as their string form.
            Save(userID.ToString());
        }
        public virtual void Save(Guid userID)
        {
            Save(userID.ToString());
        }
        /// <summary>
        /// Before the base save, each column not backed by a data mapping that is unread or
        /// non-null, or by a loaded or unread related object through a matching foreign key, is
        /// set to DBNull. Related lists are saved with the same user name before this record.
        /// </summary>
        public virtual void Save(string userName)
        {

            MappingList mappings = getMappings();

            // For each column, any mapping that keeps it sets success; columns left without one
            // are set to DBNull below.
            foreach (TableSchema.TableColumn column in BaseSchema.Columns)
            {
                bool success = false;
                foreach (KeyValuePair<string, Mapping> pair in mappings)
                {
                    // A data mapping read as null, or set to null after it was read, does not keep
                    // its column, so that column is written as DBNull. One not read yet keeps the
                    // value loaded from the database.
                    if (pair.Value is DataMapping && (pair.Value.Value != null || !pair.Value.IsLoaded))
                    {
                        DataMapping mapping = (DataMapping)pair.Value;
                        if (mapping.ColumnName == column.ColumnName)
                        {
                            success = true;
                        }
                    }
                    else if (pair.Value is DataRelationMapping)
                    {
                        DataRelationMapping mapping = (DataRelationMapping)pair.Value;

                        if (mapping.Value is IBusinessObject)
                        {

                            if (mapping.Value != null)
                            {
                                IBusinessObject foreignBusinessObject = (IBusinessObject)mapping.Value;

                                foreach (TableSchema.ForeignKeyTable fk in this.table.ForeignKeys)
                                {
                                    if (fk.Name == mapping.RelatedTable.TableName && fk.ColumnName == column.ColumnName)
                                    {
                                        // The foreign key column is kept when the related object
                                        // is loaded or the relation was not read yet; otherwise
                                        // it is cleared.
                                        if (foreignBusinessObject.IsLoaded || !mapping.IsLoaded)
                                        {
                                            success = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (mapping.Value is IBusinessObjectList)
                        {
                            IBusinessObjectList list = (IBusinessObjectList)mapping.Value;
                            // This call sits inside the column loop, so each related list is saved
                            // once for every column of this schema, all before this record's own
                            // save.
                            list.Save(userName);
                        }
                    }
                }
                if (!success)
                {
                    // The primary key column is never set to DBNull.
                    if (column.ColumnName != GetPrimaryKeyName())
                    {
                        SetColumnValue(column.ColumnName, DBNull.Value);
                    }
                }
            }

            // The base save runs only after the columns were adjusted above.
            base.Save(userName);
        }


        #region IBusinessObject Members

        

        public void LoadRelations()
        {
            // Loads every mapped relation, and each loaded related object is given the same full
            // list of names.
            LoadRelations(getMappings().Names);
        }

        public abstract TableSchema.Table GetTableSchema();
        #endregion

        #region IBusinessObject Members

        /// <summary>
        /// Exposes the base ActiveRecord primary key value through the interface.
        /// </summary>
        object IBusinessObject.GetPrimaryKeyValue()
        {
            return base.GetPrimaryKeyValue();
        }

        /// <summary>
        /// The interface property reads and writes the base ActiveRecord's IsLoaded flag.
        /// </summary>
        bool IBaseBusinessObject.IsLoaded
        {
            get
            {
                return base.IsLoaded;
                
            }
            set
            {
                base.IsLoaded = value;
            }
        }

        #endregion
    }
}
