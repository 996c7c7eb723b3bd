using System.Data.Entity;
using Dashboard.Dominio.Interfaces.Repository;

namespace Dashboard.Dominio
{
    // The table of entity T (a Dashboard.Contexto.Models class) in a context.
    public class Repository<T> : IRepository where T : class
    {
        public Repository(DbContext contexto)
        {
            Contexto = contexto;
        }

        public DbContext Contexto { get; }
    }
}

namespace Dashboard.Dominio.Repository
{
    // The same repository under the name three controllers import.
    public class Repository<T> : Dashboard.Dominio.Repository<T> where T : class
    {
        public Repository(DbContext contexto) : base(contexto) { }
    }
}
