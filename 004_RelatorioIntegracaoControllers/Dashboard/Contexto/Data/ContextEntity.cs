using System.Data.Common;
using System.Data.Entity;

namespace Dashboard.Contexto.Data
{
    // The reports' database. No EF provider serves MariaDB or Firebird here, so the model is never
    // built: repositories and services read through Database.Connection with plain ADO.NET.
    public class ContextEntity : DbContext
    {
        static ContextEntity()
        {
            System.Data.Entity.Database.SetInitializer<ContextEntity>(null);
        }

        public ContextEntity() : base("name=ConnectionEntity") { }

        public ContextEntity(string nameOrConnectionString) : base(nameOrConnectionString) { }

        public ContextEntity(DbConnection connection) : base(connection, true) { }
    }
}
