/*
 * Lets an object or list be filled as the related side of another business object's relation.
 */
using System.Collections.Generic;
using SubSonic;
using SubSonic.Schema;

namespace Catalyst
{
    public interface IDataRelational
    {
        SubSonic.TableSchema.Table GetTableSchema();
        void LoadAsRelation(TableSchema.Table RelatedTableSchema, string ForeignKeyName, object PrimaryKeyValue, HashSet<Aggregate> Aggregates);
        void LoadRelations(List<string> RelationNames);
    }
}
