using System.Collections.Generic;
using System.Data;
using SubSonic;

namespace Catalyst
{
    /// <summary>
    /// A list of values (an enum, for example) read from the primary key column of the table that
    /// GetTableSchema gives.
    /// </summary>
    public abstract class ValueTypeList<ItemType, ListType> : List<ItemType>, IDataRelational
        where ItemType : struct
        where ListType : ValueTypeList<ItemType, ListType>, new()
    {
        public abstract TableSchema.Table GetTableSchema();

        /// <summary>
        /// Appends the key of every row of the table.
        /// </summary>
        public ListType LoadAll()
        {
            TableSchema.Table schema = GetTableSchema();
            foreach (DataRow row in CachedDataLoader.GetCachedData(new CachedDataLoader.DataRequest(schema)).Rows)
            {
                this.Add(new Tools().ConvertType<ItemType>(row[schema.PrimaryKey.ColumnName]));
            }
            return (ListType)this;
        }

        /// <summary>
        /// Replaces the values with the keys of the cached rows of RelatedTableSchema whose
        /// ForeignKeyName column equals PrimaryKeyValue.
        /// </summary>
        public void LoadAsRelation(TableSchema.Table RelatedTableSchema, string ForeignKeyName, object PrimaryKeyValue, HashSet<Aggregate> Aggregates)
        {
            this.Clear();
            foreach (DataRow row in CachedDataLoader.GetCachedData(new CachedDataLoader.DataRequest(RelatedTableSchema)).Rows)
            {
                if (row[ForeignKeyName].Equals(PrimaryKeyValue))
                {
                    this.Add(new Tools().ConvertType<ItemType>(row[RelatedTableSchema.PrimaryKey.ColumnName]));
                }
            }
        }

        /// <summary>
        /// Values have no relations: nothing to load.
        /// </summary>
        public void LoadRelations(List<string> RelationNames)
        {
        }
    }
}
