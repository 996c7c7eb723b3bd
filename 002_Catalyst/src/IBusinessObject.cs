/*
 * Declares what BusinessObject exposes to generic callers. IBaseBusinessObject covers lazy
 * loading, the loaded flag, the mapping list and reading values by name; IBusinessObject adds the
 * primary key and loading from a DataRow. It also has the Save overloads, which
 * BusinessObject.Save uses to write a related object's key into its own foreign key column.
 */
using System;

using System.Xml.Serialization;

using SubSonic.Schema;
using System.Xml.Schema;
using System.Data;

namespace Catalyst
{
    public interface IBaseBusinessObject
    {
        bool UseLazyLoading
        {
            get;
            set;
        }
        bool IsLoaded
        {
            get;
            set;
        }
        MappingList GetMappings();       

        T GetObjectValue<T>(string Name);

        Object GetObjectValue(string Name);
    }

    public interface IBusinessObject : IBaseBusinessObject
    {
        #region methods

        

        string GetPrimaryKeyName();
        Object GetPrimaryKeyValue();

        #region overloads (for interface)

        #region Load Records
        void Load(DataRow Row);
        void Load(TableSchema.Table TableSchema, DataRow Row);
        #endregion
        #region Save
        void Save();
        void Save(int userID);
        void Save(Guid userID);
        void Save(string userName);
        #endregion
        #endregion


        #endregion
    }
}
