/*
 * Binds Employee business objects to the Northwind employee table schema, but GetMappings returns
 * an empty list, so no named fields are declared.
 */
using Catalyst;
using SubSonic.TableSchema;
using Northwind.DAL;

namespace NorthwindBusinessObjects
{
    public class Employee : BusinessObject<Employee>
    {
        public override MappingList GetMappings()
        {
            return new MappingList();
        }

        public override Table GetTableSchema()
        {
            return Northwind.DAL.Employee.Schema;
        }
    }
}
