/*
 * Lists Region enum values rather than business objects, backed by the Northwind region table
 * schema.
 */
using Catalyst;
using SubSonic.TableSchema;
using Northwind.DAL;

namespace NorthwindBusinessObjects
{
    public class RegionCollection : ValueTypeList<Region, RegionCollection>
    {
        public override Table GetTableSchema()
        {
            return Northwind.DAL.Region.Schema;
        }
    }
}
