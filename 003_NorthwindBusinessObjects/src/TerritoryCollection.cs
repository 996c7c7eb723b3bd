/*
 * Lists Territory objects and reports the Northwind territory table schema, the same one each
 * Territory reports.
 */
using Catalyst;
using SubSonic.TableSchema;
using Northwind.DAL;

namespace NorthwindBusinessObjects
{
    public class TerritoryCollection : BusinessObjectList<Territory, TerritoryCollection>
    {
        public override Table GetTableSchema()
        {
            return Northwind.DAL.Territory.Schema;
        }
    }
}
