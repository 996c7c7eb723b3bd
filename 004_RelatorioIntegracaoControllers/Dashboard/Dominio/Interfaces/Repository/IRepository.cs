using System.Data.Entity;

namespace Dashboard.Dominio.Interfaces.Repository
{
    // What a report service takes from either Repository<T>: the context its table is read from.
    public interface IRepository
    {
        DbContext Contexto { get; }
    }
}
