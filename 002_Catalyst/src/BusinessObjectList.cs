using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SubSonic;
using SubSonic.Sugar;
using System.ComponentModel.Design;
using System.Collections;
using Table = SubSonic.TableSchema.Table;
using Utility = SubSonic.Utilities.Utility;

namespace Catalyst
{
    /// <summary>
    /// The generic version of the BusinessObjectList
    /// </summary>
    [Serializable]
    public abstract partial class BusinessObjectList<ItemType, ListType> : SubSonic.ActiveList<ItemType, ListType>, IBusinessObjectList, IDataRelational
        where ItemType : BusinessObject<ItemType>, new()
        where ListType : BusinessObjectList<ItemType, ListType>, new()
    {
        #region " Shared Properties "
        /// <summary>
        /// The static field exists once per closed generic type, so each ItemType/ListType pair
        /// shares one schema. Every LoadAll and Load overwrites it, and the last schema set applies
        /// to all instances of that list type.
        /// </summary>
        protected internal static Table table;
        private static readonly object _lockBaseSchema = new object();
        #endregion

        #region " Methods "

        public abstract Table GetTableSchema();

        #region " IDataRelational "

		/// <summary>
		/// Loads the data relation members, applying aggregate functions or not
		/// </summary>
		/// <param name="RelatedTableSchema">Related DAO object.</param>
		/// <param name="ForeignKeyName">Name of the foreign key.</param>
		/// <param name="PrimaryKeyValue">The PrimaryKey value.</param>
		/// <param name="Aggregates">Aggregates to apply.</param>
		public void LoadAsRelation(Table RelatedTableSchema, string ForeignKeyName, object PrimaryKeyValue, HashSet<Aggregate> Aggregates)
		{
			this.LoadAsRelation<IDataRelational>(RelatedTableSchema, ForeignKeyName, PrimaryKeyValue, Aggregates);
		}

		/// <summary>
		/// Loads the relations for each object in the list.
		/// Relation to be loaded are specified by name.
		/// </summary>
		/// <param name="RelationNames">The relation names to be loaded.</param>
		public void LoadRelations(List<string> RelationNames)
		{
			// Does nothing when the list is empty or no relation names are given. Otherwise every
			// item loads the same set of relations.
			if (this.Items != null && this.Items.Count > 0 && RelationNames != null && RelationNames.Count > 0)
			{
				foreach (ItemType item in this.Items)
				{
					item.LoadRelations(RelationNames);
				}
			}
		}
        #endregion

        #region " Overrides "

        /// <summary>
        /// The Base Schema for the object
        /// </summary>
        protected internal static Table BaseSchema
        {
            get
            {
                // This getter relies on the ListType constructor to assign table as a side effect,
                // and the new instance is thrown away. If construction leaves table null, null is
                // returned.
                if(table == null)
                {
                    lock(_lockBaseSchema)
                    { 
                        new ListType();
                    }
                }
                return table;
            }
            set
            {
                table = value;
            }
        }

        /// <summary>
        /// List type selection method
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="OrderBys">OrderBy Dictionary KeyValuePaired by Column Name and Sort Direction (set the attribute to null to bypass)</param>
        /// <returns></returns>
        public ListType LoadAll<T>(Dictionary<string, OrderByDirection> OrderBys) where T : ItemType, new()
        {
            return this.LoadAll<T>(GetTableSchema(), OrderBys);
        }

        /// <summary>
        /// List type selection method without OrderBy clauses
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="TableSchema">The TableSchema to use when selecting</param>
        /// <returns></returns>
        public ListType LoadAll<T>(Table TableSchema) where T : ItemType, new()
        {
            return this.LoadAll<T>(TableSchema, null);
        }

        /// <summary>
        /// List type selection method
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="TableSchema">The TableSchema to use when selecting</param>
        /// <param name="OrderBys">OrderBy Dictionary KeyValuePaired by Column Name and Sort Direction (set the attribute to null to bypass)</param>
        /// <returns></returns>
        public ListType LoadAll<T>(Table TableSchema, Dictionary<string, OrderByDirection> OrderBys) where T : ItemType, new()
        {
            // The cache request is keyed by TableSchema itself, not by the shared BaseSchema that
            // another thread may have replaced meanwhile.
            BaseSchema = TableSchema;
            // Items from the cached list are appended to whatever this list already holds. Calling
            // LoadAll twice on one instance therefore lists each row twice.
            List<T> cachedList = CachedDataLoader.GetCachedList<T>(new CachedDataLoader.DataRequest(TableSchema, OrderBys));
            // Cast works because T derives from ItemType. This copies the references, not the
            // objects.
            List<ItemType> originalList = new List<ItemType>(cachedList.Cast<ItemType>());
            base.AddRange(originalList);
            return (ListType)this;
        }

        /// <summary>
        /// List type selection method
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public ListType LoadAll<T>() where T : ItemType, new()
        {
            return this.LoadAll<T>(GetTableSchema());
        }

        public virtual ListType LoadAll(Dictionary<string, OrderByDirection> OrderBys)
        {
            return this.LoadAll<ItemType>(GetTableSchema(), OrderBys);
        }

        public virtual ListType LoadAll(Table TableSchema, Dictionary<string, OrderByDirection> OrderBys)
        {
            return this.LoadAll<ItemType>(TableSchema, OrderBys);
        }

        public virtual ListType LoadAll()
        {
            return this.LoadAll<ItemType>();
        }

        public virtual ListType LoadAll(Table TableSchema)
        {
            return this.LoadAll<ItemType>(TableSchema);
        }
        #endregion

        /// <summary>
        /// Clears the cache for this type of object
        /// </summary>
        public void ClearCache()
        {
            // The cache entry removed is the one for GetTableSchema() only. A list loaded with
            // another TableSchema keeps its entry. BaseSchema is reset to that default as a side
            // effect.
            BusinessObjectList<ItemType, ListType>.BaseSchema = GetTableSchema();
            // The same cache CachedDataLoader fills, also outside an ASP.NET request.
            System.Web.HttpRuntime.Cache.Remove(CachedDataLoader.GetCacheKey(BusinessObjectList<ItemType, ListType>.BaseSchema));
        }

        /// <summary>
        /// Reloads the list with a fresh copy of the data
        /// </summary>
        /// <returns></returns>
        public ListType ReloadAll()
        {
            return this.ReloadAll<ItemType>();
        }

        /// <summary>
        /// Reloads the list with a fresh copy of the data by item type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public ListType ReloadAll<T>() where T : ItemType, new()
        {
            // The cache is cleared first so that the following LoadAll reads the database instead
            // of the cached rows. Existing items are removed, so the list holds only the fresh
            // ones.
            ClearCache();
            this.Clear();
            return this.LoadAll<T>();
        }

        /// <summary>
        /// Loads the list without reloading all of the objects - thus resetting the status of IsNew and IsDirty for each object
        /// </summary>
        /// <param name="List">An existing List of the derived Type</param>
        public void Load(ListType List)
        {
            // The items are added as they are, through this.Add, without being read again from the
            // database.
            Load(List.ToArray<ItemType>());
        }

        /// <summary>
        /// Loads the list without reloading all of the objects - thus resetting the status of IsNew and IsDirty for each object
        /// </summary>
        /// <param name="collection">An IEnumerable List of the Derived type</param>
        public void Load(IEnumerable<ItemType> collection)
        {
            foreach (ItemType obj in collection)
                this.Add(obj);
        }

        /// <summary>
        /// Loads the DAOList from a DataReader
        /// </summary>
        /// <param name="Reader"></param>
        public virtual void LoadAndCloseReader(IDataReader Reader)
        {
            this.LoadAndCloseReader<ItemType>(GetTableSchema(), Reader);
        }

        /// <summary>
        /// Loads the DAOList from a DataReader
        /// </summary>
        /// <param name="Reader"></param>
        public virtual void LoadAndCloseReader<T>(IDataReader Reader) where T : ItemType, new()
        {
            this.LoadAndCloseReader<T>(GetTableSchema(), Reader);
        }

        /// <summary>
        /// Loads the DAOList from a DataReader
        /// </summary>
        /// <param name="Reader"></param>
        public void LoadAndCloseReader(Table ViewSchema, IDataReader Reader)
        {
            LoadAndCloseReader<ItemType>(ViewSchema, Reader);
        }

        /// <summary>
        /// Loads the DAOList from a DataReader
        /// </summary>
        /// <param name="Reader"></param>
        protected internal void LoadAndCloseReader<T>(Table ViewSchema, IDataReader Reader) where T : ItemType, new()
        {
            // The finally closes the reader even when loading fails partway. Rows already added
            // stay in the list.
            try
            {
                this.Load<T>(ViewSchema, Reader);
            }
            finally
            {
                //close the reader
                if (Reader != null)
                    Reader.Close();
            }
        }

        /// <summary>
        /// Loads the DAOList from a DataReader
        /// </summary>
        /// <param name="Reader"></param>
        public virtual void Load(IDataReader Reader)
        {
            Load<ItemType>(GetTableSchema(), Reader);
        }

        /// <summary>
        /// Loads the DAOList from a DataReader
        /// </summary>
        /// <param name="Reader"></param>
        public virtual void Load<T>(IDataReader Reader) where T : ItemType, new()
        {
            Load<T>(GetTableSchema(), Reader);
        }

        public void Load(Table ViewSchema, IDataReader Reader)
        {
            Load<ItemType>(ViewSchema, Reader);
        }

        /// <summary>
        /// Loads the DAOList from a DataReader
        /// </summary>
        /// <param name="Reader"></param>
        protected internal void Load<T>(Table ViewSchema, IDataReader Reader) where T : ItemType, new()
        {
            T item = default(T);
            // This replaces the shared static schema for every list of this type. item.Load below
            // takes ViewSchema itself, which no other thread can replace.
            BaseSchema = ViewSchema;

            Dictionary<string, object> KeyValuePairs = null;

            // while there is another record present
            while (Reader.Read())
            {
                try
                {
                    // get the values
                    KeyValuePairs = new Dictionary<string, object>();
                    // Each row becomes a column-name-to-value map. A result set with two columns
                    // of the same name makes Add throw, and the catch below replaces that
                    // exception.
                    for (int i = 0; i < Reader.FieldCount; i++)
                    {
                        KeyValuePairs.Add(Reader.GetName(i), Reader[i]);
                    }

                    // create a new item and load it
                    item = new T();
                    item.Load(ViewSchema, KeyValuePairs);

                    // add it to the internal list
                    base.Add(item);
                }
                catch
                {
                    // Any failure on a row is replaced by an exception whose message is only the
                    // first column's name. The original exception is not kept as the inner
                    // exception.
                    throw new Exception(Reader.GetName(0));
                }
            }
        }

        /// <summary>
        /// Loads the list from a table
        /// </summary>
        /// <param name="DataTable"></param>
        public void Load(DataTable DataTable)
        {
            this.Load(GetTableSchema(), DataTable);
        }

        /// <summary>
        /// Loads the list from a table
        /// </summary>
        /// <param name="DataTable"></param>
        public void Load(Table TableSchema, DataTable DataTable)
        {
            // As with the reader path, the shared static schema changes for all lists of this
            // type, and each item takes TableSchema itself.
            BaseSchema = TableSchema;
            ItemType item = default(ItemType);
            foreach (DataRow dr in DataTable.Rows)
            {
                item = new ItemType();
                item.Load(TableSchema, dr);
                base.Add(item);
            }
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public virtual void Save()
        {
            // Saves with an empty user name.
            Save(String.Empty);
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public virtual void Save(int userID)
        {
            // The numeric id is saved in its string form, e.g. 42 becomes "42".
            this.Save(userID.ToString());
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public virtual void Save(Guid userID)
        {
            this.Save(userID.ToString());
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public virtual void Save(string userName)
        {
            // Items are saved one by one in list order. A throw stops the loop, and this method
            // does not undo the items saved before it.
            foreach (ItemType newItem in this)
                newItem.Save(userName);
        }

        #endregion
    }
}
