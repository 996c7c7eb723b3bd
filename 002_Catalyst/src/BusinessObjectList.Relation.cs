/*
 * Builds a list from the shared table cache rather than from its own query: every cached row of
 * the related table is scanned once, and each match becomes a new item.
 */
using System.Collections.Generic;
using System.Data;
using SubSonic;
using Table = SubSonic.TableSchema.Table;

namespace Catalyst
{
    public abstract partial class BusinessObjectList<ItemType, ListType>
        where ItemType : BusinessObject<ItemType>, new()
        where ListType : BusinessObjectList<ItemType, ListType>, new()
    {
        /// <summary>
        /// Replaces the items with one object for each cached row of RelatedTableSchema whose
        /// ForeignKeyName column equals PrimaryKeyValue.
        /// </summary>
        protected internal void LoadAsRelation<T>(Table RelatedTableSchema, string ForeignKeyName, object PrimaryKeyValue, HashSet<Aggregate> Aggregates) where T : IDataRelational
        {
            // Records the related table as the schema of the list's items before any item is
            // added.
            BaseSchema = RelatedTableSchema;
            // The whole table is read on first use and then shared, so the rows here are only
            // read.
            DataTable relatedTableDataCache = CachedDataLoader.GetCachedData(new CachedDataLoader.DataRequest(RelatedTableSchema));

            this.Clear();
            foreach (DataRow row in relatedTableDataCache.Rows)
            {
                // Equals on boxed values compares type as well as value: an Int32 key 5 does not
                // match an Int64 column value 5. A DBNull foreign key matches only a DBNull
                // PrimaryKeyValue.
                if (row[ForeignKeyName].Equals(PrimaryKeyValue))
                {
                    // A fresh item for each match, filled from its row by Load.
                    ItemType item = new ItemType();
                    item.Load(RelatedTableSchema, row);
                    this.Add(item);
                }
            }
        }
    }
}
