/*
 * Describes a named value loaded from a related table instead of from a column of the owner's row.
 * It carries the related table's schema, an optional owner column used as the matching key, and
 * aggregates that BusinessObject passes on to LoadAsRelation. Every shorter constructor chains to
 * the four-argument one, leaving unspecified parts null.
 */
using System.Collections.Generic;
using SubSonic.Schema;

namespace Catalyst
{
    public class DataRelationMapping : Mapping
    {


        #region Properties
        TableSchema.Table relatedTable;
        public TableSchema.Table RelatedTable
        {
            get { return relatedTable; }
            set { relatedTable = value; }
        }

        
        string foreignKeyColumnName;
        /// <summary>
        /// Used by GetObjectValue only when the related table appears among the owner's primary-key
        /// tables; when null or empty the owner's primary key column is used.
        /// </summary>
        public string ForeignKeyColumnName
        {
            get { return foreignKeyColumnName; }
            set { foreignKeyColumnName = value; }
        }

        HashSet<SubSonic.Aggregate> aggregates;
        /// <summary>
        /// May be null; it is passed as is to LoadAsRelation.
        /// </summary>
        public HashSet<SubSonic.Aggregate> Aggregates
        {
            get { return aggregates; }
            set { aggregates = value; }
        }
        #endregion

        #region Constructors
        public DataRelationMapping(string Name, TableSchema.Table RelatedTable, HashSet<SubSonic.Aggregate> Aggregates)
            : this(Name, RelatedTable, null, Aggregates)
        {
        }
        public DataRelationMapping(string Name, TableSchema.Table RelatedTable)
            : this(Name, RelatedTable, null, null)
        {
        }
        public DataRelationMapping(string Name, TableSchema.Table RelatedTable, string ForeignKeyColumnName)
            : this(Name, RelatedTable, ForeignKeyColumnName, null)
        {
        }
        /// <summary>
        /// ForeignKeyColumn is dereferenced here, so it must not be null.
        /// </summary>
        public DataRelationMapping(string Name, TableSchema.Table RelatedTable, TableSchema.TableColumn ForeignKeyColumn)
            : this(Name, RelatedTable, ForeignKeyColumn.ColumnName, null)
        {
        }
        public DataRelationMapping(string Name, TableSchema.Table RelatedTable, string ForeignKeyColumnName, HashSet<SubSonic.Aggregate> Aggregates)
        {
            this.Name = Name;
            this.relatedTable = RelatedTable;
            this.foreignKeyColumnName = ForeignKeyColumnName;
            this.aggregates = Aggregates;
        }

        #endregion
    }
}
