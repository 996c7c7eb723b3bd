/*
 * Lists Employee objects and reports the same Northwind employee table schema that a single
 * Employee reports.
 */
using Catalyst;
using SubSonic.TableSchema;
using Northwind.DAL;

namespace NorthwindBusinessObjects
{
    public class EmployeeCollection : BusinessObjectList<Employee, EmployeeCollection>
    {
        public override Table GetTableSchema()
        {
            return Northwind.DAL.Employee.Schema;
        }
    }
}
