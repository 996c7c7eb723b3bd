using System.Data.Common;
using System.Data.Entity;

namespace Dashboard.Contexto.Data
{
    // The reports' database. No EF provider serves MariaDB or Firebird here, so the model is never
    // built: repositories and services read through Database.Connection with plain ADO.NET.
    public class ContextEntity : DbContext
    {
        // Under Mono, once a Firebird connection has been opened through a context, configuration sections read
        // for the first time come back without the application's entries: read the provider factories first.
        static ContextEntity()
        {
            DbProviderFactories.GetFactoryClasses();
        }

        public ContextEntity() : base("name=ConnectionEntity") { }

        public ContextEntity(string nameOrConnectionString) : base(nameOrConnectionString) { }

        public ContextEntity(DbConnection connection) : base(connection, true) { }
    }
}
